using System;
using System.Collections;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.Windows.Forms;
using System.Text;

/// <summary>
///	Localize
/// 
/// Provides a quick means of loading localized resources into the application.
/// In the constructor, theCulture is set to value related to the CultureInfo.ToString property 
/// of the CultureInfo class. For instance, passing "en-US" passes the US English Culture to the 
/// assembly load method. This would cause a resource assembly named "IntLib.resources.dll" to be 
/// search for and loaded. The .resources file inside provided the String resources similar to 
/// <data name="xxx">yyyy</data>. The extended ResourceManager class is used to open a String specified 
/// as xxx=yyyy. In this case yyyy is returned. The reason for extending the ResourceManager class 
/// is due to a problem encountered when trying to specify a non-Ascii string using the standard 
/// Resource Manager. Certain string would cause an error ("Illegal XML character") during the 
/// schema parsing stage in the framework. This error would not allow the resourc assembly to be
/// built.
/// </summary>
/// 
[System.Runtime.InteropServices.GuidAttribute("F2012E0E-BD56-44c8-8E5B-A632EDB7553C")]
[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
[System.Runtime.InteropServices.ComVisible(false)]
public class cLocalize
{
    /// <summary>
    /// All state is static and shared by every instance, so the culture and resource manager chosen
    /// by the first constructor call stay in force for the whole process.
    /// </summary>
    static string theCulture = string.Empty;
    static System.Resources.ResourceManager rm = null;
    static CultureInfo ci;
    static Assembly myAssembly;
    static System.Collections.Hashtable m_StringCache = new System.Collections.Hashtable();

    // Constructor --
    public cLocalize(string sAssemblyName, string theCulture, string sBaseName)
    {
        // Only the first construction sets up the resource manager; later calls with another
        // culture or base name leave it unchanged.
        if (rm == null)
        {
            bool exceptionOccurred = false;

            // CultureInfo rejects an unknown culture name by throwing, and that exception is not
            // caught here, so a bad name fails the constructor.
            ci = new CultureInfo(theCulture);

            // A missing or unloadable satellite assembly is not an error; lookups then fall back
            // to the executing assembly's own resources.
            try
            {
                myAssembly = Assembly.Load(sAssemblyName + ", Culture=" + theCulture);
            }
            catch
            {
                exceptionOccurred = true;
            }

            if (exceptionOccurred)
                rm = new ResourceManager(sBaseName, Assembly.GetExecutingAssembly());
            else
                rm = new ResourceManager(sBaseName, myAssembly);
        }
    }

    // This handles the menus
    public void LocalizeMenu(Menu menu)
    {
        foreach (MenuItem menuItem in menu.MenuItems)
        {
            // Items with submenus are recursed into and their own text is left as it is; only leaf
            // items other than the "-" separator are translated.
            if (menuItem.MenuItems.Count > 0)
                LocalizeMenu(menuItem);
            else if (menuItem.Text != "-")
                menuItem.Text = GetString(menuItem.Text);
        }
    }

    /// <summary>
    ///	LocalizeControl - Extensible to multiple controls
    ///	
    ///	Parameters:
    ///		-ctl:	Name of the control from which to Localize
    /// 
    ///	Purpose:
    ///		Localizes the contents of the control specified
    /// </summary>
    public void LocalizeControl(Control ctl)
    {
        foreach (Control childCtrl in ctl.Controls)
        {
            // See if this control has children:
            //  (Recursive)
            if (childCtrl.HasChildren == true)
                LocalizeControl(childCtrl);

            // A child's text is translated after its children are, and empty text is skipped so
            // GetString is never asked to parse it.
            if (childCtrl.Text != string.Empty)
                childCtrl.Text = GetString(childCtrl.Text);
        }
    }

    /// <summary>
    ///	LocalizeForm
    ///	
    ///	Parameters:
    ///		-frmForm:	The form being localized
    /// 
    ///	Purpose:
    ///		Localizes the controls on the form
    /// </summary>
    // This handles non-menu parts of forms
    public void LocalizeForm(Form frmForm)
    {
        // Text with no leading number and "=" comes back null from GetString, so such a caption is
        // cleared rather than kept.
        frmForm.Text = GetString(frmForm.Text);

        //  Go through each controls on the form,
        // see if it has children (like the "Status" combobox
        // on the right-click menu for the talk list),
        // and localize if needed:
        foreach (Control ctrlControl in frmForm.Controls)
        {
            // Unlike menu items, a control that has children is still translated itself
            // after the recursion.
            if (ctrlControl.HasChildren == true)
                // Note:  Recursion will take care of ctrlControl
                LocalizeControl(ctrlControl);

            if (ctrlControl.Text != string.Empty)
                ctrlControl.Text = GetString(ctrlControl.Text);
        }
    }

    /// <summary>
    ///	GetString
    ///	
    ///	Parameters:
    ///		-sId:	This is the string ID in "00="text format
    ///		-args:	ParamArray 
    /// 
    ///	Purpose:
    ///		Returns the text from the resource, formatted with the
    ///		required arguments inserted into the string.  Note that this
    ///		method should be used whenever formatting strings with replacement
    ///		parameters (e.g. {0}).
    /// </summary>
    public string GetString(string sId, params object[] args)
    {
        try
        {
            string sMessage = GetString(sId);

            if (sMessage == null)
                return string.Empty;
            else
            {
                // A format error, for example a "{1}" placeholder with only one argument, is
                // caught below and yields an empty string.
                sMessage = String.Format(sMessage, args);
                return sMessage;
            }
        }
        catch
        {
            return String.Empty;
        }
    }

    /// <summary>
    ///	GetString
    ///	
    ///	Parameters:
    ///		-sId:	This is the string ID in "00="text format
    /// 
    ///	Purpose:
    ///		Returns the text from the resource
    /// </summary>
    public string GetString(string sId)
    {
        string s, sResource = null;
        try
        {
            if (sId == null)
            {
                return null;
            }
            // The id is everything before the first "="; with "12=Save" the key is "12" and the
            // fallback text is "Save".
            int i = sId.IndexOf("=");
            if (i == -1)
            {
                return null;
            }
            s = sId.Substring(0, i);
            // A non-numeric prefix returns null without touching the cache or resources.
            if (IsNumeric(s))
            {
                // See if the resource string has been placed in the cache
                try
                {
                    // A hit in the cache skips the resource manager entirely, so the first value
                    // stored for a number, translated or fallback, is reused for the rest of the
                    // process.
                    if ((sResource = (string)m_StringCache[s]) == null)
                    {
                        sResource = rm.GetString(s);
                        if (sResource != null)
                        {
                            // Hashtable.Add throws on a duplicate key; the outer catch then turns
                            // that into an empty string.
                            m_StringCache.Add(s, sResource);
                        }
                    }
                }
                catch
                {
                    // Since i is always less than the length, this holds; a trailing "=" gives an
                    // empty fallback text.
                    if (sId.Length > i)
                    {
                        sResource = sId.Substring(i + 1);
                        m_StringCache.Add(s, sResource);
                    }
                }

                // Second try if string could not be loaded from the cache
                if (sResource == null)
                {
                    // Reached when the resource has no entry for the number; the embedded text is
                    // cached so the lookup is not repeated.
                    if (sId.Length > i)
                    {
                        sResource = sId.Substring(i + 1);
                        m_StringCache.Add(s, sResource);
                    }
                }
            }
            return sResource;
        }
        catch
        {
            // Too many error messages shown to user here,
            // choosing not to display to user because
            // a fail-safe exists (Try-Catch here,
            // and "If...Else" with sResource String).
            return String.Empty;
        }
    }

    static private bool IsNumeric(string theValue)
    {
        try
        {
            // Accepts anything Convert.ToInt32 parses, including a leading sign or surrounding
            // spaces; values outside the Int32 range count as non-numeric.
            Convert.ToInt32(theValue);
            return true;
        }
        catch
        {
            return false;
        }
    }
}
