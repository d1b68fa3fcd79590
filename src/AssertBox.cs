/*
 * Shows a modal dialog for a failed assertion, with the failing location and a stack listing. Fail
 * runs the steps in a fixed order: GetTrace captures the stack and picks the hot frame,
 * GetAssertText builds the title and message from that frame, and ShouldIgnore checks the derived
 * keys against ignoreTable before anything is shown. Ignore choices and cached source lines are
 * held in per-instance tables, so they only persist across assertions if the same AssertBox is
 * reused. The caller reads Break after Fail returns to decide whether to break into the debugger.
 */
namespace DwarfManager
{
	using System;
	using System.Windows.Forms;
	using System.Diagnostics;
	using System.IO;
	using System.Collections;
	using System.Drawing;
	using System.Reflection;
	using System.Text;
	using System.ComponentModel;

	/// <summary>
	/// Used to have visual assertion dialogs.
	/// </summary>
	public class AssertBox : Form
	{
		private string FullClassName;
		private string ClassName;
		private string MethodName;
		private string MethodCall;
		private string FullFileName;
		private string FileName;
		private string FileNameAndLine;
		private string AssertText;
		private string MessageText;
		private int    Line;
		/// <summary>
		/// Reset to false at the start of every Fail and set to true only by the Debug button, so
		/// it reflects the latest dialog alone.
		/// </summary>
		public bool Break;

		private System.Windows.Forms.Button btnIgnore;
		private System.Windows.Forms.Button btnIgnoreAlways;
		private System.Windows.Forms.Button btnDebug;
		private System.Windows.Forms.Button btnAbort;
		private System.Windows.Forms.TextBox txtStack;
		private System.Windows.Forms.TextBox txtMessage;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel panel1;
		private System.ComponentModel.Container components = null;
		private string TraceText;
		private StackFrame HotFrame;
		/// <summary>
		/// Only the keys matter; the DBNull values are placeholders.
		/// </summary>
		private System.Collections.Hashtable ignoreTable = new System.Collections.Hashtable();
		/// <summary>
		/// Maps a "File(line)" key to the text first shown for that location, so repeat failures
		/// there show the same text.
		/// </summary>
		private System.Collections.Hashtable lineTable = new System.Collections.Hashtable();

		public AssertBox()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.btnIgnore = new System.Windows.Forms.Button();
			this.btnIgnoreAlways = new System.Windows.Forms.Button();
			this.btnDebug = new System.Windows.Forms.Button();
			this.btnAbort = new System.Windows.Forms.Button();
			this.txtStack = new System.Windows.Forms.TextBox();
			this.txtMessage = new System.Windows.Forms.TextBox();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnIgnore
			// 
			this.btnIgnore.Location = new System.Drawing.Point(7, 8);
			this.btnIgnore.Name = "btnIgnore";
			this.btnIgnore.Size = new System.Drawing.Size(95, 22);
			this.btnIgnore.TabIndex = 0;
			this.btnIgnore.Text = "Ignore";
			this.btnIgnore.Click += new System.EventHandler(this.btnIgnore_Click);
			// 
			// btnIgnoreAlways
			// 
			this.btnIgnoreAlways.Location = new System.Drawing.Point(104, 8);
			this.btnIgnoreAlways.Name = "btnIgnoreAlways";
			this.btnIgnoreAlways.Size = new System.Drawing.Size(95, 23);
			this.btnIgnoreAlways.TabIndex = 0;
			this.btnIgnoreAlways.Text = "Ignore Always";
			this.btnIgnoreAlways.Click += new System.EventHandler(this.btnIgnoreAlways_Click);
			// 
			// btnDebug
			// 
			this.btnDebug.Location = new System.Drawing.Point(300, 8);
			this.btnDebug.Name = "btnDebug";
			this.btnDebug.Size = new System.Drawing.Size(95, 22);
			this.btnDebug.TabIndex = 0;
			this.btnDebug.Text = "Debug";
			this.btnDebug.Click += new System.EventHandler(this.btnDebug_Click);
			// 
			// btnAbort
			// 
			this.btnAbort.Location = new System.Drawing.Point(200, 8);
			this.btnAbort.Name = "btnAbort";
			this.btnAbort.Size = new System.Drawing.Size(95, 23);
			this.btnAbort.TabIndex = 0;
			this.btnAbort.Text = "Abort";
			this.btnAbort.Click += new System.EventHandler(this.btnAbort_Click);
			// 
			// txtStack
			// 
			this.txtStack.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtStack.Location = new System.Drawing.Point(9, 70);
			this.txtStack.Multiline = true;
			this.txtStack.Name = "txtStack";
			this.txtStack.ReadOnly = true;
			this.txtStack.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtStack.Size = new System.Drawing.Size(398, 207);
			this.txtStack.TabIndex = 1;
			this.txtStack.Text = "";
			this.txtStack.WordWrap = false;
			// 
			// txtMessage
			// 
			this.txtMessage.BackColor = System.Drawing.SystemColors.ControlLight;
			this.txtMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtMessage.Dock = System.Windows.Forms.DockStyle.Top;
			this.txtMessage.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtMessage.Location = new System.Drawing.Point(9, 9);
			this.txtMessage.Multiline = true;
			this.txtMessage.Name = "txtMessage";
			this.txtMessage.Size = new System.Drawing.Size(398, 53);
			this.txtMessage.TabIndex = 2;
			this.txtMessage.Text = "";
			// 
			// splitter1
			// 
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter1.Location = new System.Drawing.Point(9, 62);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(398, 8);
			this.splitter1.TabIndex = 3;
			this.splitter1.TabStop = false;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.btnIgnore);
			this.panel1.Controls.Add(this.btnIgnoreAlways);
			this.panel1.Controls.Add(this.btnDebug);
			this.panel1.Controls.Add(this.btnAbort);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(9, 277);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(398, 32);
			this.panel1.TabIndex = 4;
			// 
			// AssertBox
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(416, 318);
			this.Controls.Add(this.txtStack);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.txtMessage);
			this.DockPadding.All = 9;
			this.Name = "AssertBox";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Assert Failed...";
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Closing the dialog first lets ShowDialog unwind before the application is asked to exit.
		/// </summary>
		private void btnAbort_Click(object sender, System.EventArgs e)
		{
			this.Close();
			Application.Exit();
		}

		/// <summary>
		/// ShowDialog returns after Close, and the caller then sees Break as true.
		/// </summary>
		private void btnDebug_Click(object sender, System.EventArgs e)
		{
			this.Close();
			Break = true;
		}

		/// <summary>
		/// Stores the current file-and-line key, so later failures at the same location return
		/// before the dialog is shown.
		/// </summary>
		private void btnIgnoreAlways_Click(object sender, System.EventArgs e)
		{
			IgnoreLine();
			this.Close();
		}

		private void btnIgnore_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void btnIgnoreMethod_Click(object sender, System.EventArgs e)
		{
			IgnoreMethod();
			this.Close();
		}

		private void btnIgnoreFile_Click(object sender, System.EventArgs e)
		{
			IgnoreFile();
			this.Close();
		}

		private void btnIgnoreClass_Click(object sender, System.EventArgs e)
		{
			IgnoreClass();
			this.Close();
		}

		private void btnSave_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		public void Fail(string message, string detailMessage)
		{
			Break = false;

			if( detailMessage != null && detailMessage.Length > 0 ) 
			{
				message = message + " " + detailMessage;
			}

			if( message == null ) 
			{
				message = "";
			}

			// GetTrace has to run first because GetAssertText reads the HotFrame it sets.
			GetTrace();
			GetAssertText(message);

			// The ignore check comes after GetAssertText because the keys it tests are computed
			// there.
			if( ShouldIgnore() ) return;

			txtMessage.Text = AssertText;
			txtStack.Text = TraceText;

			ShowDialog();
		}

		private void GetAssertText(string message)
		{
			ClassName = "";
			MethodName = "";
			MethodCall = "";
			FileName = "";
			FullFileName = "";
			FileNameAndLine = "";
			Line = 0;
			AssertText = message;
			MessageText = message;
			Text = "Assertion failed...";

			// Without a hot frame, the title stays generic and the text is the raw message.
			if( HotFrame == null) return;

			MethodBase method = HotFrame.GetMethod();
			ClassName = method.DeclaringType.Name;
			FullClassName = method.DeclaringType.FullName;
			MethodName = ClassName + "." + method.Name;
			FullFileName = HotFrame.GetFileName();
			Line = HotFrame.GetFileLineNumber();
			
			Text = string.Format("Assertion failed in {0}", MethodName);

			if( IsValid(FullFileName) )
			{
				FileName = BaseName(FullFileName, '\\');
				FileNameAndLine = string.Format("{0}({1})", FileName, Line);
				AssertText = MethodName+" - "+FileNameAndLine; 
			}

			// ignore error if file name is null
			if (FullFileName == null) return;

			// The first failure at a location stores either its message or, if the message is
			// empty, the source line from GetLine; later failures at that key reuse the stored
			// text even if their message differs.
			string lineText = (string)lineTable[FileNameAndLine];
			if( lineText == null ) 
			{
				lineText = (message != "") ? message : GetLine();
			}
			lineTable[FileNameAndLine] = lineText;
		
			AssertText = string.Format("{0}\r\n  {1}", AssertText, lineText);
		}

		/// <summary>
		/// Reads Line lines while keeping the last non-empty trimmed line, so a blank target line
		/// yields the nearest text above it. A file shorter than Line, or a Line of 0, gives an
		/// empty string, and read errors come back as "Exception: " text.
		/// </summary>
		private string GetLine()
		{
			int count = Line;

			TextReader tr = null;
			string currentLine = string.Empty;

			try {
				tr = File.OpenText(FullFileName);

				while( count > 0 )
				{
					count--;
					string s = tr.ReadLine();
					if( s == null ) break;
					if( s != "" ) 
					{
						currentLine = s.Trim();
					}
					if( count == 0 ) return currentLine;
				}
			}
			catch( Exception e ) 
			{
				return  "Exception: " + e.Message;
			}
			finally 
			{
				if( tr != null ) tr.Close();
			}

			return string.Empty;
		}

		/// <summary>
		/// Returns the part after the last separator, or the whole name if there is none;
		/// "a\b\c.cs" gives "c.cs".
		/// </summary>
		private string BaseName(string name, char ch)
		{
			int pos = name.LastIndexOf(ch);
			if( pos == -1 ) return name;
			return name.Substring(pos+1);
		}

		private void GetTrace()
		{
			// Skipping two frames drops GetTrace and Fail; true asks for file and line
			// information.
			StackTrace st = new StackTrace(2, true);

			TraceText = string.Empty;
			HotFrame = null;

			StackFrame sf;
			MethodBase meth;
			int skipFrames = 0;

			// Finds the last frame declared by a class named Debug or Trace; skipFrames points
			// just past it, so the listing starts at the code that made the assertion call. With
			// no such frame, skipFrames stays 0.
			for( int i = 0; i < st.FrameCount; i++ )
			{
				sf = st.GetFrame(i);
				meth = sf.GetMethod();

				if( meth == null ) continue;

				string className = meth.DeclaringType.Name;
   
				if( className == "Debug" || className == "Trace" ) 
				{
					skipFrames = i + 1;
				}
			}

			StringBuilder sb = new StringBuilder();
		
			for( int i = skipFrames; i < st.FrameCount; i++ )
			{
				sf = st.GetFrame(i);
				meth = sf.GetMethod();

				if( meth == null ) continue;

				// If the frame at skipFrames has no method, HotFrame remains null.
				if( i == skipFrames ) HotFrame = sf;

				sb.Append( GetMethodCall(meth) );

				string fullFileName = sf.GetFileName();
				if( fullFileName != null )
				{
					sb.AppendFormat(" {0}({1})", BaseName(fullFileName, '\\'), sf.GetFileLineNumber() );
				}
				
				sb.Append(Environment.NewLine);
			}

			TraceText = sb.ToString();
		}

		/// <summary>
		/// Builds a signature with short type names, for example "Foo.Bar(Int32 x, String s)".
		/// </summary>
		public string GetMethodCall(MethodBase meth)
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat("{0}.{1}(", meth.DeclaringType.Name, meth.Name);
			ParameterInfo[] args = meth.GetParameters();
			
			for( int i = 0; i < args.Length; i++ )
			{
				ParameterInfo pi = args[i];
				if( i != 0 ) sb.Append(", ");
				sb.AppendFormat("{0} {1}", pi.ParameterType.Name, pi.Name);
			}

			sb.Append(")");

			return sb.ToString();
		}

		/// <summary>
		/// A match on any one of the keys suppresses the dialog.
		/// </summary>
		private bool ShouldIgnore()
		{
			return Ignored(FullClassName) || Ignored(FileNameAndLine) || Ignored(MethodCall) || Ignored(FullFileName);
		}

		private void Ignore(string key)
		{
			// Empty keys are never stored, so locations without a file or class cannot match.
			if( key != null && key != "" )
			{
				ignoreTable[key] = DBNull.Value;
			}
		}

		private void IgnoreLine()
		{
			Ignore(FileNameAndLine);
		}

		private void IgnoreMethod()
		{
			Ignore(MethodCall);
		}

		private void IgnoreClass()
		{
			Ignore(FullClassName);
		}

		private void IgnoreFile()
		{
			Ignore(FullFileName);
		}

		private bool Ignored(string text)
		{
			return ( text != null && text != "" && ignoreTable.Contains(text) );
		}

		public bool IsValid(string s)
		{
			if( s == null || s.Length == 0 ) 
				return false;

			return true;
		}
	}
}
