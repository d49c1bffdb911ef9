/*
 * Declares four marker attributes for properties: KeyID, DoNotInitialise, SkipDispose and
 * IgnoreDefault. None carries data; each is allowed once per property and is not inherited. They
 * have no behaviour of their own.
 */
using System;

namespace DRABETRO.BL.Core
{
	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public sealed class KeyIDAttribute : Attribute
	{
		public KeyIDAttribute()
		{
		}
	}

	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public sealed class DoNotInitialiseAttribute : Attribute
	{
		public DoNotInitialiseAttribute()
		{
		}
	}

	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public sealed class SkipDisposeAttribute : Attribute
	{
		public SkipDisposeAttribute()
		{
		}
	}

	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public sealed class IgnoreDefaultAttribute : Attribute
	{
		public IgnoreDefaultAttribute()
		{
		}
	}
}
