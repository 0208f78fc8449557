using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
public partial class TA_uc_FooterForgotPwd : System.Web.UI.UserControl
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // The Footer_CopyRightInfo key must exist in appSettings; a missing key gives null, so
        // ToString throws.
        Label1.Text = ConfigurationManager.AppSettings["Footer_CopyRightInfo"].ToString();
    }
}
