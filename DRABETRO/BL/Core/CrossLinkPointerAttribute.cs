/*
 * A marker attribute for a single property; it carries no data and is not inherited.
 */
using System;

namespace DRABETRO.BL.Core
{
	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public sealed class CrossLinkPointerAttribute : Attribute
	{
		public CrossLinkPointerAttribute()
		{
		}
	}
}
