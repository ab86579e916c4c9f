using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace NASSetupDelegate
{
	/// <summary>
	/// The white band at the top of every wizard page: the page's title and, below it, what the page
	/// asks for. Each page sets both texts in its Load handler.
	/// </summary>
	public class SetupHeader : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components = null;
		public System.Windows.Forms.Label		lblTitle;
		public System.Windows.Forms.Label		lblSubTitle;
		private System.Windows.Forms.Label		lblSeparator;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblTitle = new System.Windows.Forms.Label();
			this.lblSubTitle = new System.Windows.Forms.Label();
			this.lblSeparator = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblTitle
			// 
			this.lblTitle.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblTitle.Location = new System.Drawing.Point(24, 20);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(490, 20);
			this.lblTitle.TabIndex = 0;
			// 
			// lblSubTitle
			// 
			this.lblSubTitle.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblSubTitle.Location = new System.Drawing.Point(40, 50);
			this.lblSubTitle.Name = "lblSubTitle";
			this.lblSubTitle.Size = new System.Drawing.Size(474, 36);
			this.lblSubTitle.TabIndex = 1;
			// 
			// lblSeparator
			// 
			this.lblSeparator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblSeparator.Location = new System.Drawing.Point(0, 102);
			this.lblSeparator.Name = "lblSeparator";
			this.lblSeparator.Size = new System.Drawing.Size(534, 2);
			this.lblSeparator.TabIndex = 2;
			// 
			// SetupHeader
			// 
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.lblSubTitle);
			this.Controls.Add(this.lblSeparator);
			this.Name = "SetupHeader";
			this.Size = new System.Drawing.Size(534, 104);
			this.ResumeLayout(false);

		}
		#endregion

		public SetupHeader()
		{
			InitializeComponent();
		}
	}
}
