/// <summary>
/// Bundles two voxel positions, two ushort type values and three flags in a mutable struct that is
/// copied on each assignment.
/// </summary>
public struct ToolActionData
{
    public Welremex.Vector3Int voxelHit;
    public Welremex.Vector3Int voxelBuild;
    public ushort typeHit;
    public ushort typeSelected;
    public bool didHitVoxel;
    public bool didHitUnity;
    public bool onCooldown;
}
