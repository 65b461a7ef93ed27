using System;
using System.Windows.Forms;
using System.Collections;
using System.Xml;

using AocCommon;
using AocCS;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace vellaTra
{
	/// <summary>
	/// Summary description for CSAdmin.
	/// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class CSAdmin: vellaTra.ICSAdmin, IDisposable
	{
        /// <summary>
        /// Filled as an out argument by ReadNodeList; GetPhonebookSyncState calls getNodes on it
        /// only after that call returned 0.
        /// </summary>
        private CSNetwork m_Network;
        private FormSyncProgress m_frmSyncProgress;
        private ArrayList m_pbkGlobalPhoneBook = new ArrayList();
        private ArrayList m_pbkNodesSpecifics = new ArrayList();

		public CSAdmin()
		{
		}

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
		/// <summary>
		/// This only asks for the administrator login. The clock is written in
		/// PasswordFormSetOXOTime_AdminLogged once the login succeeds, so a cancelled login changes
		/// nothing.
		/// </summary>
		public void SetOXOTime () 
		{
			OperatorPassword form = new OperatorPassword();
			form.AdminLogged		+= new EventHandler(PasswordFormSetOXOTime_AdminLogged);
			form.LoginAdmin();
		}
		
		/// <summary>
		/// The local time is sent as a string. On any exception the error is logged and an empty
		/// string is returned.
		/// </summary>
		public string GetOXOTime () 
		{
			string szDate=string.Empty;
			try
			{
				int retValue;
				
				BlfForm.m_CentralServices.GetOXOTime ( DateTime.Now.ToString(), out szDate, out retValue);
			}
			catch (Exception exc)
			{
				BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.Technical, this.ToString() + " Error while trying to set OXO time to " + DateTime.Now.ToString() + " " + exc.Message);			
			}
			return szDate;
		}

		/// <summary>
		/// Check all sites' synchro status and report the status
		/// </summary>
		/// <param name="szSate"></param>
		/// <returns> 0 if all sites are synchronized, - 1 if sites have different synchro status or were not updated,
		///											  - 2 if a site's synchro state could not be read
		/// </returns>
		public int GetPhonebookSyncState(string szSate)
		{
			// This holds the status of the latest call only. The value returned to the caller is
			// iRetValue, which starts at 0, so an empty site list reports "synchronised"; a network
			// or site list that can't be read reports -2.
			int iCallStatus=0;
			CSNode []nodeList;
			DateTime wantedSyncDate =new DateTime(0);
			string wantedSyncInfo=string.Empty;
			DateTime lastSyncDate= new DateTime(0);
			string lastSyncInfo =string.Empty;
			bool bFirstSite=true;
			int nRetValue;
			int iRetValue=0;
			
			try
			{
				iCallStatus=ReadNodeList();
				if (0==iCallStatus)
				{
					iCallStatus=m_Network.getNodes(out nodeList);
					if (0==iCallStatus)
					{
						//Browse site list to determine phonebook synchronisation status
						foreach (CSNode aSite in nodeList)
						{
							iCallStatus=aSite.ReadPropertyDateTime("LastSyncDate",out lastSyncDate,out nRetValue);
							if (0==iCallStatus)
							{
								iCallStatus=aSite.ReadPropertyString("SyncInfo",out lastSyncInfo,out nRetValue);
								if (0==iCallStatus)
								{
									// The first site whose two properties were both read sets the
									// reference date, and every later site is compared with it.
									if (bFirstSite)
									{
										wantedSyncDate=lastSyncDate;
										bFirstSite=false;
									}
									else
									{
										if (lastSyncDate!=wantedSyncDate)
											iRetValue=-1;
									}
									// The comparison is ordinal and case-sensitive. Any other
									// SyncInfo text marks the sites as not updated.
									if (lastSyncInfo!="PIMphony has updated")
										iRetValue=-1;
								}
								else
								{
									// A failed SyncInfo read, like a failed date read, makes the
									// site's state unreadable.
									BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.Diagnostic, this.ToString() + " Error while getting site synchro state (SYNC_INFO). " + DateTime.Now.ToString());
									iRetValue=-2;
								}
							}
							else
							{
								BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.Diagnostic, this.ToString() + " Error while getting site synchro state (LAST_SYNC_DATE). " + DateTime.Now.ToString());
								// A later site can still set -1 over this value, so -2 is returned
								// only if no later mismatch follows.
								iRetValue=-2;
							}

						}
					}
					else
					{
						BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.Diagnostic, this.ToString() + " Unable to read network site list" + DateTime.Now.ToString());
						iRetValue=-2;
					}
				}
				else
				{
					BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.Diagnostic, this.ToString() + " Unable to read network topology" + DateTime.Now.ToString());
					iRetValue=-2;
				}
			}
			catch (Exception ex)
			{
				// Exceptions are logged, and the sites not yet checked leave the state unread.
				BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.Technical, this.ToString() + " Error while getting Phonebook synchro state. " + DateTime.Now.ToString() + " " + ex.Message);
				iRetValue=-2;
			}
			return iRetValue;
		}

		public void PhonebookSync () 
		{
			try
			{
				int retValue =0;
				// The progress form is created before the login but shown only once the
				// administrator has logged in, so a cancelled login leaves it unshown.
				m_frmSyncProgress=new FormSyncProgress(BlfForm.m_CentralServices);
				if (0==retValue)
				{
					OperatorPassword form = new OperatorPassword();
					form.AdminLogged		+= new EventHandler(PasswordFormSync_AdminLogged);
					form.AdminLogCancel		+= new EventHandler(PasswordFormSync_AdminLogCancel);
					form.LoginAdmin();
				}
				else
				{
					Message ErrorMsg = new Message(cErrorMessage.GetErrorMessageFromCode(retValue),cLocalizeBlf.Localizer.GetString("2371=Phonebook synchronization problem."));
					ErrorMsg.Show();
				}
			}
			catch (Exception exc)
			{
				BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.Technical, this.ToString() + " Error while synchronizing Phonebook. " + DateTime.Now.ToString() + " "+ exc.Message);				
			}	
		}
		
		/// <summary>
		/// On cancel there is nothing to undo, because the progress form was never shown.
		/// </summary>
		private void PasswordFormSync_AdminLogCancel(object sender, EventArgs e)
		{
		}

		private void PasswordFormSync_AdminLogged(object sender, EventArgs e) 
		{
			try
			{
				int retValue=0;

				m_frmSyncProgress.Show();
				if (0!=retValue)
				{
					Message ErrorMsg = new Message(cErrorMessage.GetErrorMessageFromCode(retValue),"");
					ErrorMsg.Show();
				}
			}
			catch (Exception exc)
			{
				BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.Technical, this.ToString() + " Error while synchronizing Phonebook on OXO " + DateTime.Now.ToString() + " "+ exc.Message);				
			}	
		}

		
		/// <summary>
		/// A file that can't be read as a speed-dial list returns -38 and leaves the PBX's list as
		/// it is; otherwise central services' code for the new list is returned.
		/// </summary>
		public int CollectiveSpeedDialImport (string szFilename,string szFormat)
		{
			CSExternalSubscriber[] extSubscribers=XmlReadCollectiveSpeedDialFile(szFilename);
			if (null==extSubscribers)
				return (-38);
			return BlfForm.m_CentralServices.SetCollectiveSpeedDial(extSubscribers);
		}

		/// <summary>
		/// The list comes from the phone-book synchronizer, as in FormSyncProgress's export. A file
		/// that can't be written returns -38.
		/// </summary>
		public int CollectiveSpeedDialExport (string szFilename,string szFormat)
		{
			int retValue;
			try
			{
				CSPhoneBookSynchronizer pbkSynchronizer;
				CSExternalSubscriber[] extSubscribers=null;
				retValue=BlfForm.m_CentralServices.GetPhoneBookSynchronizer(out pbkSynchronizer);
				if (0==retValue)
					retValue=pbkSynchronizer.GetCollectiveSpeedDial(out extSubscribers);
				if (0==retValue)
					XmlWriteCollectiveSpeedDialFile(szFilename, extSubscribers);
			}
			catch (Exception exc)
			{
				retValue=-38;
				BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.Technical, this.ToString() + " Error while exporting collective speed dial to " + szFilename + " " + exc.Message);
			}
			return retValue;
		}


		/// <summary>
		/// This sets the switch clock to this PC's local time and then logs the administrator out,
		/// also when setting the time throws.
		/// </summary>
		private void PasswordFormSetOXOTime_AdminLogged(object sender, EventArgs e) 
		{
			try
			{
				try
				{
					BlfForm.m_CentralServices.SetOXOTime(DateTime.Now);
				}
				finally
				{
					BlfForm.m_CentralServices.LogoutAdmin();
				}
			}
			catch (Exception exc)
			{
				BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.Technical, this.ToString() + " Error while trying to set OXO time to " + DateTime.Now.ToString() + " "+ exc.Message);			
			}
		}

		/// <summary>
		/// This returns the central-services status, where 0 means m_Network was filled. An exception
		/// is logged and -1 is returned.
		/// </summary>
		private int ReadNodeList()
		{
			int retValue=0; 

			try
			{
				retValue=BlfForm.m_CentralServices.GetNetworkGlobalProperties(out m_Network);
			}
			catch (Exception exc)
			{
				BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.Technical, this.ToString() + " Error while reading node list " + DateTime.Now.ToString() + " "+ exc.Message);	
				retValue=-1;
			}			
			return retValue;
		}

		/// <summary>
		/// Written as FormSyncProgress writes its ExternalSubscribers section: OxoPhoneBook,
		/// FullPhoneBook, ExternalSubscribers, one Entry per subscriber. A file that can't be
		/// written throws.
		/// </summary>
		private void XmlWriteCollectiveSpeedDialFile (string szFilename, CSExternalSubscriber[] extSubscribers)
		{
			cBlfXmlDocument xmlExtDir = new cBlfXmlDocument();
			XmlNode pNodeTotalPhoneBook = xmlExtDir.CreateElement(FormSyncProgress.XML_FULL_PHONE_BOOK);
			XmlNode pExternalSubscribersNode = pNodeTotalPhoneBook.AppendChild(xmlExtDir.CreateElement(FormSyncProgress.XML_EXTERNAL_SUBSCRIBERS));
			foreach (CSExternalSubscriber extSubscriber in extSubscribers)
			{
				XmlNode pEntryNode = pExternalSubscribersNode.AppendChild(xmlExtDir.CreateElement(FormSyncProgress.XML_ENTRY));
				pEntryNode.AppendChild(xmlExtDir.CreateElement(FormSyncProgress.XML_NAME)).InnerText=extSubscriber.name;
				pEntryNode.AppendChild(xmlExtDir.CreateElement(FormSyncProgress.XML_FIRST_NAME)).InnerText=extSubscriber.firstName;
				pEntryNode.AppendChild(xmlExtDir.CreateElement(FormSyncProgress.XML_SPEED_DIAL_NUMBER)).InnerText=extSubscriber.speedDialingNumber;
				pEntryNode.AppendChild(xmlExtDir.CreateElement(FormSyncProgress.XML_EXTERNAL_CALL_NUMBER)).InnerText=extSubscriber.externalCallNumber;
				pEntryNode.AppendChild(xmlExtDir.CreateElement(FormSyncProgress.XML_SHORT_NUMBER)).InnerText=""+extSubscriber.shortNumber;
			}
			xmlExtDir.UpdateNode(pNodeTotalPhoneBook, FormSyncProgress.XML_OXO_PHONE_BOOK);
			// Saved through a writer, so that a failed write reaches the caller.
			using (System.IO.StreamWriter Writer = new System.IO.StreamWriter(szFilename))
				xmlExtDir.Save(Writer);
		}


		private CSExternalSubscriber[] XmlReadCollectiveSpeedDialFile(string szFilename)
		{
			try
			{
				// A missing file leaves the document empty; it, a file without ExternalSubscribers
				// and an Entry that lacks a field or a numeric short number all throw here.
				cBlfXmlDocument xmlExtDir = new cBlfXmlDocument();
				xmlExtDir.Load(szFilename);
				XmlNodeList entryNodes = xmlExtDir.SelectSingleNode("//" + FormSyncProgress.XML_EXTERNAL_SUBSCRIBERS).SelectNodes(FormSyncProgress.XML_ENTRY);
				CSExternalSubscriber[] newwCSExternalSubscribers = new CSExternalSubscriber [entryNodes.Count];
				for (int i=0; i<entryNodes.Count; i++)
				{
					CSExternalSubscriber newExternalSubscriber = new CSExternalSubscriber();
					newExternalSubscriber.speedDialingNumber =entryNodes[i][FormSyncProgress.XML_SPEED_DIAL_NUMBER].InnerText;
					newExternalSubscriber.name =entryNodes[i][FormSyncProgress.XML_NAME].InnerText;
					newExternalSubscriber.firstName=entryNodes[i][FormSyncProgress.XML_FIRST_NAME].InnerText;
					newExternalSubscriber.externalCallNumber=entryNodes[i][FormSyncProgress.XML_EXTERNAL_CALL_NUMBER].InnerText;
					newExternalSubscriber.shortNumber=int.Parse(entryNodes[i][FormSyncProgress.XML_SHORT_NUMBER].InnerText);
					newwCSExternalSubscribers[i] = newExternalSubscriber;
				}
				return newwCSExternalSubscribers;
			}
			catch (Exception exc)
			{ 
				BlfForm.m_GLog.Add(Assembly.VELLATRA, Severity.ERROR, Category.Technical, this.ToString() + " " + exc.Message);
			}
			return null;
		}
	}
}
