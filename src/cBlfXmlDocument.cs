/*
 * An XmlDocument that logs load and save errors instead of throwing and treats the root's direct
 * children as named sections. GetNode finds a section, and UpdateNode replaces, adds or deletes
 * one, first creating the declaration and root when the document is empty.
 */
using System;
using System.Xml;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using AocCommon;

namespace vellaTra
{
	/// <summary>
	/// Summary description for cBlfXmlDocument
	/// </summary>
    [ComVisible(false)]
    internal class cBlfXmlDocument: XmlDocument
    {
		public override void Load(string FileName)
		{
			try
			{
				// External resources such as a DTD are not fetched. A load error is only logged,
				// so a new document stays empty and callers must cope with a missing root.
				this.XmlResolver = null;
				base.Load(FileName);
				vellaTra.BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.INFO, Category.Diagnostic, this.ToString() + " Loaded " + FileName);
			}
			catch(Exception exc)
			{
				vellaTra.BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.Technical, this.ToString() + " " + exc.Message);
			}
		}

		public void MakeDeclaration()
		{
			XmlDeclaration NewDecl;
			XmlElement root ;
			
			try 
			{
				NewDecl = this.CreateXmlDeclaration("1.0", "utf-8", null);
				root = this.DocumentElement;
				// On an empty document the root is null, so the declaration is appended as the
				// first node; a second declaration throws and is only logged.
				this.InsertBefore (NewDecl, root);
			}
			catch (InvalidOperationException exc)
			{
				vellaTra.BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.Technical, this.ToString() + " XmlDeclaration seems already to exist: " + exc.Message);
			}
		}


		public void UpdateNode(XmlNode NewNode)
		{
			UpdateNode (NewNode,"Configuration");
		}
		
		/// <summary>
		/// Only the first root child with NewNode's name is touched, and a NewNode without children
		/// deletes it; for example, an empty Options element removes the existing Options section.
		/// NewNode must come from this document, and rootName only matters when no root exists.
		/// </summary>
		public void UpdateNode(XmlNode NewNode, string rootName)
		{
			XmlElement root;
			XmlNode RootNode;
			XmlNode ExistingNode = null;

			root = this.DocumentElement;
			if (root == null)
			{
				this.MakeDeclaration();
				RootNode = this.CreateElement(rootName);
				this.AppendChild(RootNode);
				root = this.DocumentElement;
			}
		
			if (root != null)
			{
				ExistingNode =root.FirstChild;
				while (ExistingNode != null)
				{
					if (ExistingNode.Name == NewNode.Name)
					{
					break;
					}
					ExistingNode = ExistingNode.NextSibling;
				} 
			}

			if (ExistingNode == null)
			{
				if(NewNode.HasChildNodes)
					root.AppendChild(NewNode);
			}
			else
			{
				if (NewNode.HasChildNodes)
					root.ReplaceChild(NewNode, ExistingNode);
				else
					root.RemoveChild(ExistingNode);
					
			}
		}

		public override void Save(string FileName )
		{
			try 
			{ 
				// The output is written as indented UTF-8. Failures are logged, not thrown, and the
				// file is closed either way.
				using (XmlTextWriter Writer = new XmlTextWriter (FileName, Encoding.UTF8))
				{
					Writer.Formatting = System.Xml.Formatting.Indented; 
					Save (Writer);
					Writer.Flush();
					Writer.Close();
				}
			}
			catch (Exception exc)
			{
				vellaTra.BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.Technical, this.ToString() + " " + exc.Message);
			}
		}

		public XmlNode GetNode ( string szNodeName)
		{
			XmlElement oDocumentRoot;
			XmlNode oUniqueNode;
			oDocumentRoot = this.DocumentElement;
			oUniqueNode =null;
			if (oDocumentRoot != null)
			{
				oUniqueNode = oDocumentRoot.FirstChild; 
				while (oUniqueNode != null)
				{
					if (oUniqueNode.Name == szNodeName)
					{
					break;
					}
					oUniqueNode = oUniqueNode.NextSibling;
				} 
			}
			return oUniqueNode;
		}
	}
}
