/*
 * Code-behind for an error page; it runs no logic of its own when loaded.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class GenericErrorPage : System.Web.UI.Page
{


    protected void Page_Load(object sender, EventArgs e)
    {
    }
}
