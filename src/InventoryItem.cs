using System;
using Welremex;
using Welremex.JSON;
using BlockTypes;

/// <summary>
/// Represents an item to be placed into container
/// </summary>
public struct InventoryItem
{
    /// <summary>
    /// Amount of item, if zero the item is an emtpy <see cref="InventoryItem"/>.
    /// </summary>
    public readonly int Amount;

    /// <summary>
    /// An index of item type in <see cref="ItemTypes.IndexLookup"/>.
    /// </summary>
    public readonly ushort Type;

    /// <summary>
    /// Represents an empty item.
    /// </summary>
    public static readonly InventoryItem Empty = new InventoryItem((ushort)0, 0);

    /// <summary>
    /// Creates an item with specified type and amount.
    /// </summary>
    /// <param name="type">An index of item type looked up in <see cref="ItemTypes.IndexLookup"/>.</param>
    /// <param name="amount">Amount of items.</param>
    public InventoryItem(ushort type, int amount)
    {
        this.Type = type;
        this.Amount = amount;
    }

    /// <summary>
    /// Creates an item with specified type and amount.
    /// </summary>
    /// <param name="r">Source of new item information.</param>
    public InventoryItem(ByteReader r)
    {
        // The field order, u16 type then s32 amount, must match ToBytes.
        this.Type = r.ReadU16();
        this.Amount = r.ReadS32();
    }

    /// <summary>
    /// Creates an item with specified type and amount.
    /// </summary>
    /// <param name="node">JSON representation of the item.</param>
    public InventoryItem(JSONNode node)
    {
        //must be default set
        this.Amount = 1;
        this.Type = 0;
        // A missing "amount" means one item. A missing "type" leaves type 0.
        JSONNode optional;
        if (node.GetChild("amount", out optional))
        {
            this.Amount = optional.GetAs<int>();
        }
        if (node.GetChild("type", out optional))
        {
            // The name is turned into an index on load.
            this.Type = ItemTypes.IndexLookup.GetIndex(optional.GetAs<string>());
        }
    }

    /// <summary>
    /// Converts an item to a <see cref="ByteBuilder"/>.
    /// </summary>
    /// <param name="builder">Destination of new item information.</param>
    public void ToBytes(ByteBuilder builder)
    {
        // Same order as the ByteReader constructor reads.
        builder.Write(this.Type);
        builder.Write(this.Amount);
    }

    /// <summary>
    /// Converts an item to a JSON node.
    /// </summary>
    public JSONNode GetJSON()
    {
        // Stores the type name rather than the index. The JSON constructor maps it back through
        // IndexLookup.
        return new JSONNode(NodeType.Object)
            .SetAs("type", ItemTypes.IndexLookup.GetName(this.Type))
            .SetAs("amount", this.Amount);
    }

    /// <inheritdoc />
    public override string ToString()
    {
        return string.Format(
                "[{0}x{1}]",
                this.Amount,
                ItemTypes.GetNamePrintable(this.Type)
            );
    }

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
        // Follows == below, so items counted as empty compare equal whatever their type.
        return obj is InventoryItem && this.Equals((InventoryItem)obj);
    }

    /// <summary>
    /// Indicates whether the current object is equal to an item given.
    /// </summary>
    /// <param name="other">Item to compare with</param>
    /// <returns><c>true</c> if the items are the same; <c>false</c> otherwise.</returns>
    public bool Equals(InventoryItem other)
    {
        return this == other;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Follows == below: type 0 at any amount and any type at 0 or below all hash alike.
        return this.Type == 0 || this.Amount <= 0 ? 0 : 805306457 * this.Amount ^ 201326611 * this.Type;
    }

    /// <inheritdoc />
    public static implicit operator InventoryItem(JSONNode node)
    {
        return new InventoryItem(node);
    }

    /// <inheritdoc />
    public static implicit operator JSONNode(InventoryItem item)
    {
        return item.GetJSON();
    }

    /// <summary>
    /// Represents food value getter function.
    /// </summary>
    /// <param name="spot">Item in a container.</param>
    public static readonly Func<InventoryItem, float> FuncGetFoodValue = spot =>
            ItemTypes.FoodValue(spot.Type) * spot.Amount;

    /// <summary>
    /// Represents fuel value getter function.
    /// </summary>
    /// <param name="spot">Item in a container.</param>
    public static readonly Func<InventoryItem, float> FuncGetFuelValue = spot =>
            ItemTypes.GetFuelValue(spot.Type) * spot.Amount;

    /// <summary>
    /// Represents weight getter function.
    /// </summary>
    /// <param name="spot">Item in a container.</param>
    public static readonly Func<InventoryItem, float> FuncGetWeight = spot =>
            ItemTypes.GetWeight(spot.Type) * spot.Amount;

    /// <summary>
    /// Represents amount getter function.
    /// </summary>
    /// <param name="spot">Item in a container.</param>
    public static readonly Func<InventoryItem, int> FuncGetAmount = spot => spot.Amount;
    
    /// <summary>
    /// Represents item type comparer function.
    /// </summary>
    /// <param name="spotA">Item from a container.</param>
    /// <param name="spotB">Item from another container.</param>
    public static readonly Func<InventoryItem, InventoryItem, bool> FuncTypeEquals =
            (spotA, spotB) => spotA.Type == spotB.Type;

    /// <summary>
    /// Multiplies items amount.
    /// </summary>
    public static InventoryItem operator *(InventoryItem a, int b)
    {
        // Amounts are not clamped. Results may reach zero or below, which == then treats as empty.
        return new InventoryItem(a.Type, a.Amount * b);
    }

    /// <summary>
    /// Subtracts the amount from an item.
    /// </summary>
    public static InventoryItem operator -(InventoryItem a, int b)
    {
        return new InventoryItem(a.Type, a.Amount - b);
    }

    /// <summary>
    /// Adds a given amount to an item.
    /// </summary>
    public static InventoryItem operator +(InventoryItem a, int b)
    {
        return new InventoryItem(a.Type, a.Amount + b);
    }

    /// <summary>
    /// Compares items for sameness.
    /// </summary>
    /// <returns>
    /// <c>true</c> if items are the same;
    /// <c>true</c> if both items are of type 0 (air);
    /// <c>true</c> if both amounts are less or equal 0;
    /// <c>false</c> otherwise.
    /// </returns>
    public static bool operator ==(InventoryItem a, InventoryItem b)
    {
        // Type 0 equals type 0 at any amount. Any two items with amounts of 0 or below are equal
        // whatever their types. For example, (5, 0) == (7, -2) is true, while (5, 2) == (5, 3) is
        // false.
        if (a.Type == b.Type)
        {
            if (a.Type == 0)
            {
                return true;
            }
            if (a.Amount <= 0 & b.Amount <= 0)
            {
                return true;
            }
            return a.Amount == b.Amount;
        }
        return a.Amount <= 0 & b.Amount <= 0;
    }

    /// <summary>
    /// Compares items for difference.
    /// </summary>
    /// <returns>
    /// <c>true</c> if items are different;
    /// <c>false</c> if both items are of type 0 (air);
    /// <c>false</c> if both amounts are less or equal 0;
    /// <c>false</c> otherwise.
    /// </returns>
    public static bool operator !=(InventoryItem a, InventoryItem b)
    {
        return !(a == b);
    }
}
