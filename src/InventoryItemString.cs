using Welremex;
using Welremex.JSON;

/// <summary>
/// Represents an item to be placed into container
/// </summary>
public struct InventoryItemString
{
    /// <summary>
    /// Amount of item, if zero the item is an emtpy <see cref="InventoryItem"/>.
    /// </summary>
    public readonly int Amount;

    /// <summary>
    /// A name of item type in <see cref="ItemTypes.IndexLookup"/>.
    /// </summary>
    public readonly string Type;

    /// <summary>
    /// Creates an item with specified type and amount.
    /// </summary>
    /// <param name="type">A name of item type in <see cref="ItemTypes.IndexLookup"/>.</param>
    /// <param name="amount">Amount of items.</param>
    public InventoryItemString(string type, int amount)
    {
        // The name is stored as given; nothing looks it up here.
        this.Type = type;
        this.Amount = amount;
    }

    /// <summary>
    /// Creates an item with specified type and amount.
    /// </summary>
    /// <param name="node">JSON representation of the item.</param>
    public InventoryItemString(JSONNode node)
    {
        //must be default set
        this.Amount = 1;
        // "air" takes the role that type 0 has in InventoryItem.
        this.Type = "air";
        JSONNode optional;
        if (node.GetChild("amount", out optional))
        {
            this.Amount = optional.GetAs<int>();
        }
        if (node.GetChild("type", out optional))
        {
            // The name is kept as text; no index lookup happens on load.
            this.Type = optional.GetAs<string>();
        }
    }

    /// <summary>
    /// Converts an item to a JSON node.
    /// </summary>
    public JSONNode GetJSON()
    {
        return new JSONNode(NodeType.Object)
            .SetAs("type", this.Type)
            .SetAs("amount", this.Amount);
    }

    /// <inheritdoc />
    public override string ToString()
    {
        return string.Format(
                "[{0}x{1}]",
                this.Amount,
                ItemTypes.GetNamePrintable(ItemTypes.IndexLookup.GetIndex(this.Type))
            );
    }

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
        return obj is InventoryItemString && this.Equals((InventoryItemString)obj);
    }

    /// <summary>
    /// Indicates whether the current object is equal to an item given.
    /// </summary>
    /// <param name="other">Item to compare with</param>
    /// <returns><c>true</c> if the items are the same; <c>false</c> otherwise.</returns>
    public bool Equals(InventoryItemString other)
    {
        return this == other;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Follows == below: "air" at any amount and any name at 0 or below all hash alike, the
        // null Type of default(InventoryItemString) among them.
        return this.Type == "air" || this.Amount <= 0 ? 0 : 805306457 * this.Amount ^ 201326611 * this.Type.GetHashCode();
    }

    /// <inheritdoc />
    public static implicit operator InventoryItemString(JSONNode node)
    {
        return new InventoryItemString(node);
    }

    /// <inheritdoc />
    public static implicit operator JSONNode(InventoryItemString item)
    {
        return item.GetJSON();
    }

    /// <summary>
    /// Multiplies items amount.
    /// </summary>
    public static InventoryItemString operator *(InventoryItemString a, int b)
    {
        return new InventoryItemString(a.Type, a.Amount * b);
    }

    /// <summary>
    /// Subtracts the amount from an item.
    /// </summary>
    public static InventoryItemString operator -(InventoryItemString a, int b)
    {
        return new InventoryItemString(a.Type, a.Amount - b);
    }

    /// <summary>
    /// Adds a given amount to an item.
    /// </summary>
    public static InventoryItemString operator +(InventoryItemString a, int b)
    {
        return new InventoryItemString(a.Type, a.Amount + b);
    }

    /// <summary>
    /// Compares items for sameness.
    /// </summary>
    /// <returns>
    /// <c>true</c> if items are the same;
    /// <c>true</c> if both items are of type "air";
    /// <c>true</c> if both amounts are less or equal 0;
    /// <c>false</c> otherwise.
    /// </returns>
    public static bool operator ==(InventoryItemString a, InventoryItemString b)
    {
        // String == compares ordinally and is case-sensitive, so "air" and "Air" are different
        // types.
        if (a.Type == b.Type)
        {
            if (a.Type == "air")
            {
                return true;
            }
            // Any two stacks with amounts of 0 or below are equal, same name or not.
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
    /// <c>false</c> if both items are of type "air";
    /// <c>false</c> if both amounts are less or equal 0;
    /// <c>false</c> otherwise.
    /// </returns>
    public static bool operator !=(InventoryItemString a, InventoryItemString b)
    {
        return !(a == b);
    }
}
