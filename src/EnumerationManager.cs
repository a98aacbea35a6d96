/*
 * Maps enum members to and from the text of their Description attributes by reflection. Members
 * marked Browsable(false) are left out unless a caller turns that check off. Each method walks
 * Enum.GetValues and looks up the field of the same name to read its attributes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;

namespace AutotuningModule
{
	public class EnumerationManager
	{
		/// <summary>
		/// Returns a mixed array: the Description string for members that have one and the enum
		/// value itself for those that do not; hidden members are left out.
		/// </summary>
		public static System.Array GetValues(Type enumeration)
		{
			System.Array values = System.Enum.GetValues(enumeration);
			ArrayList elements = new ArrayList();

			foreach (System.Enum value in values)
			{
				FieldInfo fi = enumeration.GetField(value.ToString());
				if (null != fi)
				{
					BrowsableAttribute[] battrs = fi.GetCustomAttributes(typeof(BrowsableAttribute), true) as BrowsableAttribute[];
					// A member without a BrowsableAttribute counts as visible.
					bool use = battrs.Length == 0 || battrs[0].Browsable;
					if (use)
					{
						DescriptionAttribute[] dattrs = fi.GetCustomAttributes(typeof(DescriptionAttribute), true) as DescriptionAttribute[];
						if (dattrs.Length > 0)
						{
							elements.Add(dattrs[0].Description);
						}
						else
						{
							elements.Add(value);
						}
					}
				}
			}

			return elements.ToArray();
		}

		public static object GetValue(Type enumeration, string description, bool checkBrowsable = true)
		{
			System.Array values = System.Enum.GetValues(enumeration);
			foreach (System.Enum value in values)
			{
				FieldInfo fi = enumeration.GetField(value.ToString());
				if (null != fi)
				{
					if (checkBrowsable)
					{
						BrowsableAttribute[] battrs = fi.GetCustomAttributes(typeof(BrowsableAttribute), true) as BrowsableAttribute[];
						if (battrs.Length > 0 && !battrs[0].Browsable)
							continue;
					}

					DescriptionAttribute[] dattrs = fi.GetCustomAttributes(typeof(DescriptionAttribute), true) as DescriptionAttribute[];
					if (dattrs.Length > 0)
					{
						// Matching is exact and case-sensitive; members without a Description
						// never match, and if nothing matches the result is null.
						if (dattrs[0].Description.Equals(description))
						{
							return value;
						}
					}
				}
			}

			return null;
		}

		public static string GetDescription(Type enumeration, System.Enum value, bool checkBrowsable = true)
		{
			System.Array values = System.Enum.GetValues(enumeration);
			foreach (System.Enum val in values)
			{
				// Values are matched by name. The result is null when the member has no
				// Description, or when it is hidden and checkBrowsable is true.
				if (val.ToString().Equals(value.ToString()))
				{
					FieldInfo fi = enumeration.GetField(val.ToString());
					if (null != fi)
					{
						if (checkBrowsable)
						{
							BrowsableAttribute[] battrs = fi.GetCustomAttributes(typeof(BrowsableAttribute), true) as BrowsableAttribute[];
							if (battrs.Length > 0 && !battrs[0].Browsable)
								continue;
						}

						DescriptionAttribute[] dattrs = fi.GetCustomAttributes(typeof(DescriptionAttribute), true) as DescriptionAttribute[];
						if (dattrs.Length > 0)
						{
							return dattrs[0].Description;
						}
					}
				}
			}
			return null;
		}
	}
}
