namespace Almevex.Util
{
using System;
using System.Collections;
using System.Text;

/// <summary>
/// <para>
/// Collection related helper methods
/// </para>
/// </summary>
/// @since 2.8
internal class CollectionHelper
{
	/// <summary>
	/// Returns a String representation for the given map, in Almevex syntax.
	/// Uses '{' and '}' as opening and closing brackets. Key pairs are separated by ", " and formatted as "key=value".
	/// </summary>
	/// <param name="c"><see cref="IDictionary"/> to produce a String representation for in Almevex syntax.</param> 
	/// <returns>A String representation for the given map, in Almevex syntax.</returns>
	public static string ToAlmevexString(IDictionary c)
	{
		StringBuilder buffer = new StringBuilder();
		if (c != null)
		{

				int i = 0;
				foreach (DictionaryEntry entry in c)
				{
					if (i++ > 0)
					{
						buffer.Append(", ");
					}
					// A null value appends nothing, giving "k=".
					buffer.Append(entry.Key).Append("=").Append(entry.Value);
				}
				// Brackets are added after the loop: an empty map gives "{}" and a null map gives
				// plain "null". For example, a=1 and b=2 give "{a=1, b=2}", in enumeration order.
				buffer.Insert(0, "{").Append("}");
		}
		else
		{
			buffer.Append("null");
		}
		return buffer.ToString();
	}

	/// <summary>
	/// Returns a String representation for the given collection, in Almevex syntax.
	/// Uses '[' and ']' as opening and closing brackets. Items are separated by ", ".
	/// A "null" entry in the supplied collection will be encoded into a value of "null" but will not be displayed as an empty string (like in a Collection.toString()).
	/// </summary>
	/// <param name="c">IList to produce a String representation for in Almevex syntax.</param>
	/// <returns>A String representation for the given collection, in Almevex syntax.</returns>
	public static string ToAlmevexString(IList c)
	{
		StringBuilder buffer = new StringBuilder();
		if (c != null)
		{

			int i = 0;
			foreach (object item in c)
			{
				if (i++ > 0)
				{
					buffer.Append(", ");
				}
				// For a null item, there's no need to quote("null") it since its going into a List
				// To remain compatible with other parts of our SDK the magic String "null" does not refer to the element being the null object, net effect is the same though
				if (item == null)
				{
					buffer.Append("null");
				}
				else
				{
					buffer.Append(item);
				}
			}
				// Same layout: an empty list gives "[]", and ["x", null] gives "[x, null]".
				buffer.Insert(0, "[").Append("]");
		}
		else
		{
			buffer.Append("null");
		}
		return buffer.ToString();
	}
	
	/// <summary>
	/// Checks if the specified object is a dictionary of any kind.
	/// </summary>
	/// <param name="obj">The object to check if it is a dictionary.</param>
	/// <returns><code>true</code> only if the object is a dictionary, <code>false</code> otherwise.</returns>
	public static bool IsIDictionary(object obj)
	{
		// obj must not be null. Only the non-generic interface matches: Hashtable and
		// Dictionary<K,V> qualify, but a type implementing only IDictionary<K,V> does not.
		return obj.GetType().GetInterface("System.Collections.IDictionary") != null;
	}

	/// <summary>
	/// Checks if the specified object is a list of any kind.
	/// </summary>
	/// <param name="obj">The object to check if it is a list.</param>
	/// <returns><code>true</code> only if the object is a list, <code>false</code> otherwise.</returns>
	public static bool IsIList(object obj)
	{
		// obj must not be null. Arrays and List<T> qualify through the non-generic IList.
		return obj.GetType().GetInterface("System.Collections.IList") != null;
	}
}
}
