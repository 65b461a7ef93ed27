/*
 * Reads and writes named values under one base key, the current user unless another is given.
 * Failures never reach the caller: reads return the default and writes return false.
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace vellaTra
{
	/// <summary>
	/// Description résumée de cRegistry.
	/// </summary>
    [ClassInterface(ClassInterfaceType.None),
     Guid("70EF78DB-92E2-43a5-B663-D02CE0B22CBF")]
    [ComVisibleAttribute(false)]
    public class cRegistry
	{
		private RegistryKey m_BaseKey;

		public cRegistry ()
		{
			m_BaseKey = Registry.CurrentUser;
		}

		public cRegistry (RegistryKey BaseKey)
		{
			m_BaseKey = BaseKey;
		}

		public int GetValue(string strKeyName, string strName, int DefaultValue)
		{
			try
			{
				using (RegistryKey keyWorkingKey = m_BaseKey.OpenSubKey(strKeyName))
				{
					// A missing subkey makes OpenSubKey return null so the call throws, and a
					// stored value of another type fails the cast; both cases return DefaultValue.
					return (int) keyWorkingKey.GetValue(strName, DefaultValue);
				}
			}
			catch
			{
				return DefaultValue;
			}
		}

		public bool SetValue(string strKeyName, string strName, int Value)
		{	
			try
			{
				using (RegistryKey keyWorkingKey = m_BaseKey.CreateSubKey(strKeyName))
				{
					// An absent value reads as -1, so writing -1 where nothing is stored creates
					// the subkey but leaves the value absent; an empty string behaves the same way
					// in the string overload.
					if (Value != (int) keyWorkingKey.GetValue(strName, -1))
					{
						keyWorkingKey.SetValue(strName, Value);
					}
					return true;
				}
			}
			catch
			{
				return false;
			}
		}

		public bool SetValue(string strKeyName, string strName, string strValue)
		{	
			try
			{
				using (RegistryKey keyWorkingKey = m_BaseKey.CreateSubKey(strKeyName))
				{
					if (strValue != (string) keyWorkingKey.GetValue(strName, ""))
					{
						keyWorkingKey.SetValue(strName, strValue);
					}
					return true;
				}
			}
			catch
			{
				return false;
			}
		}

		public string GetValue(string strKeyName, string strName, string strDefaultValue)
		{
			try
			{
				using (RegistryKey keyWorkingKey = m_BaseKey.OpenSubKey(strKeyName))
				{
					return (string) keyWorkingKey.GetValue(strName, strDefaultValue);
				}
			}
			catch
			{
				return strDefaultValue;
			}
		}
	}
}
