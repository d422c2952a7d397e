using System.Collections.Generic;

namespace Welremex.JSON
{
	/// <summary>
	/// One node of a JSON tree: an object keeping its keys in the order they were added or read,
	/// an array, or a single value (string, number, bool or null).
	/// </summary>
	public class JSONNode
	{
		private NodeType type;

		private object value;

		private OrderedDictionary<string, JSONNode> children;

		private List<JSONNode> items;

		public JSONNode(NodeType type)
		{
			this.type = type;
			if (type == NodeType.Object)
			{
				this.children = new OrderedDictionary<string, JSONNode>();
			}
			else if (type == NodeType.Array)
			{
				this.items = new List<JSONNode>();
			}
		}

		public NodeType NodeType
		{
			get
			{
				return this.type;
			}
		}

		public int ChildCount
		{
			get
			{
				if (this.type == NodeType.Object)
				{
					return this.children.Count;
				}
				if (this.type == NodeType.Array)
				{
					return this.items.Count;
				}
				return 0;
			}
		}

		/// <summary>
		/// Throws KeyNotFoundException for a missing key; GetChild and HasChild are the checking
		/// forms.
		/// </summary>
		public JSONNode this[string key]
		{
			get
			{
				return this.children[key];
			}
		}

		public JSONNode this[int index]
		{
			get
			{
				return this.items[index];
			}
		}

		/// <summary>
		/// Converts the value as Extensions.ChangeType does: a number asked for as an int or an
		/// enum is cast, a string is parsed.
		/// </summary>
		public T GetAs<T>()
		{
			return this.value.ChangeType<T>();
		}

		public T GetAs<T>(string key)
		{
			return this[key].GetAs<T>();
		}

		public bool TryGetAs<T>(string key, out T value)
		{
			JSONNode child;
			if (this.GetChild(key, out child))
			{
				value = child.GetAs<T>();
				return true;
			}
			value = default(T);
			return false;
		}

		/// <summary>
		/// Turns this node into a value node holding value.
		/// </summary>
		public JSONNode SetAs<T>(T value)
		{
			this.type = NodeType.Value;
			this.value = value;
			return this;
		}

		public JSONNode SetAs<T>(string key, T value)
		{
			this.children[key] = new JSONNode(NodeType.Value).SetAs<T>(value);
			return this;
		}

		/// <summary>
		/// False with a null child when the key is missing or this node is not an object.
		/// </summary>
		public bool GetChild(string key, out JSONNode child)
		{
			if (this.type == NodeType.Object)
			{
				return this.children.TryGetValue(key, out child);
			}
			child = null;
			return false;
		}

		public bool HasChild(string key)
		{
			return this.type == NodeType.Object && this.children.ContainsKey(key);
		}

		public void SetChild(string key, JSONNode child)
		{
			this.children[key] = child;
		}

		public void RemoveChild(string key)
		{
			this.children.Remove(key);
		}

		public void Add(JSONNode child)
		{
			this.items.Add(child);
		}

		public object GetObject()
		{
			return this.value;
		}

		public IEnumerable<JSONNode> LoopArray()
		{
			return this.items;
		}

		public IEnumerable<KeyValuePair<string, JSONNode>> LoopObject()
		{
			return this.children;
		}
	}
}
