/// <summary>
/// Holds one mutable static World reference that any code can read or replace.
/// </summary>
public static class Data
{
    public static World World;
}
