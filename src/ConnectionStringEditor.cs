using System.Windows.Forms;

namespace SchemaExplorer
{
	/// <summary>
	/// 	The dialog in which the path of the .pdm file is edited.
	/// </summary>
	public partial class ConnectionStringEditor : Form
	{
		public ConnectionStringEditor()
		{
			InitializeComponent();
		}
	}
}
