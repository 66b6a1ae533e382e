/*
 * Marker attributes for entity properties. The shown entities use PrimaryKey and AutoIncrement,
 * while MaxLength and Collation each carry one value that is fixed in the constructor.
 */
using System;

namespace Gem.SQLite.DL.SQLite
{
	public class PrimaryKeyAttribute : Attribute
	{
	}

	public class AutoIncrementAttribute : Attribute
	{
	}

	public class IndexedAttribute : Attribute
	{
	}

	public class IgnoreAttribute : Attribute
	{
	}

	public class MaxLengthAttribute : Attribute
	{
		public MaxLengthAttribute (int length)
		{
			Value = length;
		}

		public int Value { get; private set; }
	}

	public class CollationAttribute: Attribute
	{
		public CollationAttribute (string collation)
		{
			Value = collation;
		}

		public string Value { get; private set; }
	}
}
