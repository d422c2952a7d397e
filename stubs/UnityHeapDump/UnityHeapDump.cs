// Stands in for the third-party UnityHeapDump script: writes the approximate size of every static field of the game's types to gamedata/heapdump/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

public static class UnityHeapDump
{
	const int ObjectHeader = 16;
	const BindingFlags StaticFields = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
	const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();
	static readonly Dictionary<Type, bool> referenceCache = new Dictionary<Type, bool>();

	public static void Create()
	{
		List<KeyValuePair<string, long>> sizes = new List<KeyValuePair<string, long>>();
		long total = 0;
		foreach (Type type in LoadableTypes(typeof(UnityHeapDump).Assembly))
		{
			if (type.ContainsGenericParameters)
			{
				continue;
			}
			foreach (FieldInfo field in type.GetFields(StaticFields))
			{
				if (field.IsLiteral)
				{
					continue;
				}
				object value;
				try
				{
					value = field.GetValue(null);
				}
				catch (TargetInvocationException)
				{
					// The type's initializer failed; it holds nothing to count.
					continue;
				}
				long size = RootSize(field.FieldType, value);
				sizes.Add(new KeyValuePair<string, long>(type.FullName + "." + field.Name, size));
				total += size;
			}
		}
		sizes.Sort((a, b) => b.Value.CompareTo(a.Value));

		Directory.CreateDirectory("gamedata/heapdump");
		string path = string.Format("gamedata/heapdump/dump_{0:yyyyMMdd_HHmmss}.txt", DateTime.Now);
		using (StreamWriter writer = new StreamWriter(path))
		{
			writer.WriteLine("# approximate bytes reachable from each static field; total {0}", total);
			foreach (KeyValuePair<string, long> entry in sizes)
			{
				writer.WriteLine("{0}\t{1}", entry.Value, entry.Key);
			}
		}
		UnityEngine.Debug.Log("Heap dump written to " + path);
	}

	static IEnumerable<Type> LoadableTypes(Assembly assembly)
	{
		try
		{
			return assembly.GetTypes();
		}
		catch (ReflectionTypeLoadException e)
		{
			List<Type> types = new List<Type>();
			foreach (Type type in e.Types)
			{
				if (type != null)
				{
					types.Add(type);
				}
			}
			return types;
		}
	}

	/// <summary>
	/// Walks the object graph from one root; an object reached twice is counted once.
	/// </summary>
	static long RootSize(Type declared, object value)
	{
		HashSet<object> seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
		Stack<object> pending = new Stack<object>();
		long size = SlotSize(declared, value, pending, seen);
		while (pending.Count > 0)
		{
			size += ObjectSize(pending.Pop(), pending, seen);
		}
		return size;
	}

	static long SlotSize(Type declared, object value, Stack<object> pending, HashSet<object> seen)
	{
		if (declared.IsPointer)
		{
			return IntPtr.Size;
		}
		if (declared.IsValueType)
		{
			return ValueSize(declared, value, pending, seen);
		}
		if (value != null && seen.Add(value))
		{
			pending.Push(value);
		}
		return IntPtr.Size;
	}

	static long ValueSize(Type type, object value, Stack<object> pending, HashSet<object> seen)
	{
		if (type.IsEnum)
		{
			type = Enum.GetUnderlyingType(type);
		}
		if (type.IsPrimitive || type == typeof(decimal) || type == typeof(DateTime))
		{
			return PrimitiveSize(type);
		}
		long size = 0;
		foreach (FieldInfo field in Fields(type))
		{
			size += SlotSize(field.FieldType, field.FieldType.IsPointer || value == null ? null : field.GetValue(value), pending, seen);
		}
		return size;
	}

	static long ObjectSize(object obj, Stack<object> pending, HashSet<object> seen)
	{
		Type type = obj.GetType();
		string text = obj as string;
		if (text != null)
		{
			return ObjectHeader + 4 + 2L * text.Length;
		}
		Array array = obj as Array;
		if (array != null)
		{
			Type element = type.GetElementType();
			long size = ObjectHeader + 8;
			if (element.IsPrimitive || element.IsEnum || element.IsPointer)
			{
				return size + array.LongLength * (element.IsPointer ? IntPtr.Size : PrimitiveSize(element.IsEnum ? Enum.GetUnderlyingType(element) : element));
			}
			// Structs holding no references (vertices, colours...) are all the same size.
			if (element.IsValueType && !HoldsReferences(element))
			{
				return size + array.LongLength * ValueSize(element, null, pending, seen);
			}
			foreach (object item in array)
			{
				size += SlotSize(element, item, pending, seen);
			}
			return size;
		}
		// Reflection objects lead into the runtime's own caches, so they count only as themselves.
		if (obj is MemberInfo || obj is Pointer)
		{
			return ObjectHeader;
		}
		if (type.IsValueType)
		{
			return ObjectHeader + ValueSize(type, obj, pending, seen);
		}
		long total = ObjectHeader;
		foreach (FieldInfo field in Fields(type))
		{
			total += SlotSize(field.FieldType, field.FieldType.IsPointer ? null : field.GetValue(obj), pending, seen);
		}
		return total;
	}

	static bool HoldsReferences(Type type)
	{
		bool holds;
		if (!referenceCache.TryGetValue(type, out holds))
		{
			holds = (bool)typeof(RuntimeHelpers).GetMethod("IsReferenceOrContainsReferences").MakeGenericMethod(type).Invoke(null, null);
			referenceCache[type] = holds;
		}
		return holds;
	}

	static List<FieldInfo> Fields(Type type)
	{
		List<FieldInfo> fields;
		if (!fieldCache.TryGetValue(type, out fields))
		{
			fields = new List<FieldInfo>();
			for (Type t = type; t != null; t = t.BaseType)
			{
				fields.AddRange(t.GetFields(InstanceFields));
			}
			fieldCache[type] = fields;
		}
		return fields;
	}

	static int PrimitiveSize(Type type)
	{
		switch (Type.GetTypeCode(type))
		{
			case TypeCode.Boolean:
			case TypeCode.Byte:
			case TypeCode.SByte:
				return 1;
			case TypeCode.Char:
			case TypeCode.Int16:
			case TypeCode.UInt16:
				return 2;
			case TypeCode.Int32:
			case TypeCode.UInt32:
			case TypeCode.Single:
				return 4;
			case TypeCode.Decimal:
				return 16;
			case TypeCode.Int64:
			case TypeCode.UInt64:
			case TypeCode.Double:
			case TypeCode.DateTime:
				return 8;
			default:
				return IntPtr.Size;
		}
	}
}
