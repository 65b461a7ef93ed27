/*
 * Turns a numeric language code read from the registry into a culture name and lazily builds one
 * shared cLocalize instance for that culture. The Localizer getter calls InitLocalizer, which runs
 * AppCulture first so that theCulture is set before the cLocalize constructor receives it.
 */
using System;
using System.Runtime.InteropServices;
using AocCommon;

namespace vellaTra
{
	[
	ComVisibleAttribute(false),
	Guid("5158462F-9E81-4dde-9549-72068C5B91A0"),
	ClassInterface(ClassInterfaceType.None)
	]
	public class cLocalizeBlf
	{
		public cLocalizeBlf()
		{
		}	
		// how to get the language
		private static string LANG_VALUE_KEY = "lang";
		private static cLocalize m_Localizer = null;
		private static string theCulture = string.Empty;

		public static cLocalize Localizer
		{
			get
			{
				// lazy init so we don't consume the memory
				InitLocalizer();
				return m_Localizer;
			}
		}

		// initialize localization object if not already done.
		private static void InitLocalizer()
		{
			if(m_Localizer == null)
			{
				// C# initialization is order dependant
				AppCulture();
				// A failing constructor is swallowed and leaves m_Localizer null, so the getter
				// returns null and the next access tries again.
				try{m_Localizer = new cLocalize ("label.Resources",theCulture,"res.label");}catch{}
			}
		}
		/// <summary>
		/// Determine the culture
		/// </summary>
		private static string AppCulture()
		{
			// Set before the lookup so that a registry error or a code outside 0 to 17 leaves
			// en-US in place.
			theCulture = "en-US";
			try
			{
				cRegistry reg = new cRegistry();
				// The third argument "9" is the code that the switch maps to en-US.
				string theNumber  = reg.GetValue (BlfForm.strBaseRegistryKey,LANG_VALUE_KEY,"9");

				switch(theNumber)
				{
					case "0":
						theCulture = "en-GB";
						break;
					case "1":
						theCulture = "fr-FR";
						break;
					case "2":
						theCulture = "de-DE";
						break;
					case "3":
						theCulture = "es-ES";
						break;
					case "4":
						theCulture = "hu-HU";
						break;
					case "5":
						theCulture = "pl-PL";
						break;
					case "6":
						theCulture = "cs-CZ";
						break;
					case "7":
						theCulture = "nl-NL";
						break;
					case "8":
						theCulture = "it-IT";
						break;
					case "9":
						theCulture = "en-US";
						break;
							case "10":
							theCulture = "pt-PT";
							break;
						case "11":
							theCulture = "ro-RO";
							break;
						case "12":
							theCulture = "sk-SK";
							break;
						case "13":
							theCulture = "sl-SI";
							break;
						case "14":
							theCulture = "fi-FI";
							break;
						case "15":
							theCulture = "ru-RU";
							break;
						case "16":
							theCulture = "zh-CN";
							break;
						case "17":
							theCulture = "el-GR";
							break;	
				}
			}
			catch{}

			return theCulture;
		}
	}
}
