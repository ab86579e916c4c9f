/*
 * Declares an empty Windows Forms form whose constructor adds no controls or behavior.
 */
using LorlaZa;
using Welvatec.LTAuditor.NASFiler.BLPNASLogger;
using LannoVia;
using BrateVio;
using System.Windows.Forms;
using BLPNASFilerHelper;
using WelneBex;


namespace Welvatec.LTAuditor.NetAppFiler.Service.NetAppFilerService
{
    public class AuditControl : Form
    {

        public AuditControl()
        {
        }
    }
}
