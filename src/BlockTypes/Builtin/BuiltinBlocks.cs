/*
 * Keeps the numeric index of each built-in block and item type in a static field, so code can
 * compare types as numbers instead of names. Air is a fixed constant. Every other field is filled
 * by ResolveIndices, which looks up a name string in ItemTypes.IndexLookup. The result depends on
 * what that lookup holds at the moment of the call, so indices read before ResolveIndices runs are
 * still the default 0.
 */
namespace BlockTypes.Builtin
{
    public static class BuiltinBlocks
    {
        /// <summary>
        /// As a const, Air is compiled into every caller and never looked up. Selection skips cells
        /// holding this value, and InventoryItem treats type 0 as empty.
        /// </summary>
        public const ushort Air = 0;
        /// <summary>
        /// These fields are static and writable so that ResolveIndices can assign them. Until it
        /// does, each one is 0 and compares equal to Air. The suffixes XP, XN, ZP and ZN pair with
        /// lookup names ending in x+, x-, z+ and z-. Torch also has YP, for y+.
        /// </summary>
        public static ushort Banner, Dirt,
            WheatStage1, WheatStage2, WheatStage3,
            GrassTemperate, GrassRainForest, GrassSavanna, GrassTaiga, GrassTundra,
            LumberArea, Sapling, Arrow, Water,
            StoneBlock, Snow, Sand,
            CommandTool, BannerTool,
            ConstructionTool, ToolSaving,
            FlaxStage1, FlaxStage2, Flax,
            GoldCoin, CoatedPlanks, Clay, Bricks,
            BerryBush, Berry, Axe, Bow, PickAxe,
            Log, LogTemperate, Leaves, LeavesTemperate,
            BedHeadXP, BedHeadXN, BedHeadZP, BedHeadZN,
            BedEndXP, BedEndXN, BedEndZP, BedEndZN,
            Bed, FurnaceUnlitXP, FurnaceUnlitXN, FurnaceUnlitZP, FurnaceUnlitZN,
            FurnaceLitXP, FurnaceLitXN, FurnaceLitZP, FurnaceLitZN,
            OvenUnlitXP, OvenUnlitXN, OvenUnlitZP, OvenUnlitZN,
            OvenLitXP, OvenLitXN, OvenLitZP, OvenLitZN,
            QuiverXP, QuiverXN, QuiverZP, QuiverZN,
            TorchXP, TorchXN, TorchYP, TorchZP, TorchZN,
            InfiniteStone, InfiniteCoal, InfiniteGold, InfiniteIron,
            InfiniteGypsum, InfiniteClay;



        /// <summary>
        /// Each line is a separate lookup with no dependency on the others, so the order of the
        /// lines does not matter. Calling the method again re-reads the lookup table and overwrites
        /// every field. What GetIndex returns for a name it does not hold is up to ItemTypes.
        /// </summary>
        public static void ResolveIndices()
        {
            Banner = ToIndex("banner");
            Dirt = ToIndex("dirt");
            WheatStage1 = ToIndex("wheatstage1");
            WheatStage2 = ToIndex("wheatstage2");
            WheatStage3 = ToIndex("wheatstage3");
            GrassTemperate = ToIndex("grasstemperate");
            GrassRainForest = ToIndex("grassrainforest");
            GrassSavanna = ToIndex("grasssavanna");
            GrassTaiga = ToIndex("grasstaiga");
            GrassTundra = ToIndex("grasstundra");
            LumberArea = ToIndex("lumberarea");
            // The key string is spelled differently from the field name. The lookup uses the
            // string exactly as written here, so renaming the field does not change which type is
            // resolved.
            Sapling = ToIndex("sappling");
            Water = ToIndex("water");
            StoneBlock = ToIndex("stoneblock");
            Snow = ToIndex("snow");
            Sand = ToIndex("sand");
            Arrow = ToIndex("arrow");
            CommandTool = ToIndex("commandtool");
            BannerTool = ToIndex("bannertool");
            ConstructionTool = ToIndex("constructiontool");
            // This field's lookup key does not follow its field name ("savetool" rather than
            // "toolsaving"). When searching by name, search by the string.
            ToolSaving = ToIndex("savetool");
            CoatedPlanks = ToIndex("coatedplanks");
            Clay = ToIndex("clay");
            Bricks = ToIndex("bricks");
            BerryBush = ToIndex("berrybush");
            Berry = ToIndex("berry");
            FlaxStage1 = ToIndex("flaxstage1");
            FlaxStage2 = ToIndex("flaxstage2");
            Flax = ToIndex("flax");
            GoldCoin = ToIndex("goldcoin");
            Axe = ToIndex("axe");
            PickAxe = ToIndex("pickaxe");
            Bow = ToIndex("bow");
            Log = ToIndex("log");
            LogTemperate = ToIndex("logtemperate");
            Leaves = ToIndex("leaves");
            LeavesTemperate = ToIndex("leavestemperate");
            // Head pieces use "bedx+" and similar keys, end pieces use "bedendx+" and similar
            // keys, and the plain "bed" entry below is resolved separately.
            BedHeadXP = ToIndex("bedx+");
            BedHeadXN = ToIndex("bedx-");
            BedHeadZP = ToIndex("bedz+");
            BedHeadZN = ToIndex("bedz-");
            BedEndXP = ToIndex("bedendx+");
            BedEndXN = ToIndex("bedendx-");
            BedEndZP = ToIndex("bedendz+");
            BedEndZN = ToIndex("bedendz-");
            Bed = ToIndex("bed");
            FurnaceUnlitXP = ToIndex("furnacex+");
            FurnaceUnlitXN = ToIndex("furnacex-");
            FurnaceUnlitZP = ToIndex("furnacez+");
            FurnaceUnlitZN = ToIndex("furnacez-");
            FurnaceLitXP = ToIndex("furnacelitx+");
            FurnaceLitXN = ToIndex("furnacelitx-");
            FurnaceLitZP = ToIndex("furnacelitz+");
            FurnaceLitZN = ToIndex("furnacelitz-");
            OvenUnlitXP = ToIndex("ovenx+");
            OvenUnlitXN = ToIndex("ovenx-");
            OvenUnlitZP = ToIndex("ovenz+");
            OvenUnlitZN = ToIndex("ovenz-");
            OvenLitXP = ToIndex("ovenlitx+");
            OvenLitXN = ToIndex("ovenlitx-");
            OvenLitZP = ToIndex("ovenlitz+");
            OvenLitZN = ToIndex("ovenlitz-");
            QuiverXP = ToIndex("quiverx+");
            QuiverXN = ToIndex("quiverx-");
            QuiverZP = ToIndex("quiverz+");
            QuiverZN = ToIndex("quiverz-");
            TorchXP = ToIndex("torchx+");
            TorchXN = ToIndex("torchx-");
            TorchYP = ToIndex("torchy+");
            TorchZP = ToIndex("torchz+");
            TorchZN = ToIndex("torchz-");
            InfiniteStone = ToIndex("infinitestone");
            InfiniteCoal = ToIndex("infinitecoal");
            InfiniteIron = ToIndex("infiniteiron");
            InfiniteGypsum = ToIndex("infinitegypsum");
            InfiniteGold = ToIndex("infinitegold");
            InfiniteClay = ToIndex("infiniteclay");
        }

        /// <summary>
        /// Every field above is resolved through this one call.
        /// </summary>
        static ushort ToIndex(string name)
        {
            return ItemTypes.IndexLookup.GetIndex(name);
        }
    }
}
