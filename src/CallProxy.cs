/*
 * Declares two delegate signatures kept out of COM export, one taking a destination number and
 * names, one reporting two numbers.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace vellaTra
{
    [ComVisibleAttribute(false)]
    public delegate void MakeConsultCallDelegate(string DestNo,string firstname,string lastname);

    [ComVisibleAttribute(false)]
    public delegate void TransferEventHandler(object sender, string strAlertingNumber, string strDestNumber);
}
