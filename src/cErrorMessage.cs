/*
 * Turns a numeric return code into a message: the three codes in ReturnsCode get localized texts,
 * and any other code, zero included, is handed to AlcError.
 */
using System;
using System.Runtime.InteropServices;

namespace vellaTra
{
    /// <summary>
    /// Central services return codes that get their own localized text.
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum ReturnsCode { BadPassword = 2, LoginIsBlocked = 3, ServerNotConnected = 4 };

    /// <summary>
    /// Summary description for cErrorMessage.
    /// </summary>
    [ComVisibleAttribute(false)]
    [ClassInterface(ClassInterfaceType.None),
      Guid("59A1CD3B-2D52-411f-8ADB-835BC4FD87A2")]
    public class cErrorMessage
    {
        public static string GetErrorMessageFromCode(int code)
        {
            string retMsg;

            // The cases compare the code against the enum values cast to int, so changing an enum
            // value changes which code gets which text; for example, code 3 yields the
            // blocked-login text and code 5 falls through to AlcError.
            switch (code)
            {
                case (int)ReturnsCode.BadPassword:
                    {
                        retMsg = cLocalizeBlf.Localizer.GetString("2999=ERROR - Bad Password");
                        break;
                    }
                case (int)ReturnsCode.LoginIsBlocked:
                    {
                        retMsg = cLocalizeBlf.Localizer.GetString("2998=ERROR - Login Is Blocked");
                        break;
                    }
                case (int)ReturnsCode.ServerNotConnected:
                    {
                        retMsg = cLocalizeBlf.Localizer.GetString("2997=ERROR - Connection Failed");
                        break;
                    }
                default:
                    {
                        retMsg = AocCS.AlcError.GetMessageFromError(code);
                        break;
                    }
            }
            return retMsg;
        }
    }
}
