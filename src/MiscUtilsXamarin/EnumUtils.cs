using System;
using System.ComponentModel;
using System.Reflection;

namespace SelreBex.MiscUtilsXamarin
{
	public static class EnumUtils 
	{
		/// <summary>
		/// Gets the text of the DescriptionAttribute on an enum value.
		/// </summary>
		/// <typeparam name="T">The type from which to get the description of the enum</typeparam>
		/// <param name="enumerationValue">The enum with the value to get the description for</param>
		/// <returns>
		/// The description, or the name of the value if it has no description
		/// </returns>
		public static string GetDescription<T>(this T enumerationValue)
			where T : struct
		{
			Type type = enumerationValue.GetType();
			// The struct constraint allows any value type, so non-enum types are rejected here at
			// run time.
			if (!type.IsEnum)
			{
				throw new ArgumentException("EnumerationValue must be of Enum type", "enumerationValue");
			}

			//Tries to find a DescriptionAttribute for a potential friendly name
			//for the enum
			MemberInfo[] memberInfo = type.GetMember(enumerationValue.ToString());
			if (memberInfo != null && memberInfo.Length > 0)
			{
				object[] attrs = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

				if (attrs != null && attrs.Length > 0)
				{
					//Pull out the description value
					return ((DescriptionAttribute)attrs[0]).Description;
				}
			}
			//If we have no description attribute, 
			//just return the ToString of the enum
			return enumerationValue.ToString();
		}
	}
}
