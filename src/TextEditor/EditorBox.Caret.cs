/*
 * Sets the split panel's back and forward buttons while IsCollapsed2 holds and Engine is not
 * refreshing, and otherwise disables both if HasRedo holds.
 */
using System.Windows.Forms;
using TextEditor;
using XmlEditor;

namespace TextEditor
{
	public partial class EditorBox : RichTextBox
	{
		#region EVENT HANDLING

		public void UpdateCaretState()
		{
			if (IsEmbedded)
				return;

			SplitEditorPanel statusPanel = this.Context.SplitPanel;
			if (statusPanel == null)
				return;

			if (IsCollapsed2 && !Engine.Refreshing)
			{
				EditorBox box = Engine.LeftEditor.Focused ? Engine.LeftEditor : Engine.RightEditor;

				// Back buttons are enabled when FindUnmatchedLine, started one past this position,
				// returns a non-negative index.
				int pos = box.AnchorIndex + box.CurrentLineIndex;
				statusPanel.SetBackButtons((Engine.FindUnmatchedLine(box, pos + 1) >= 0));
				DiffRange r, c;
				statusPanel.SetForwardButtons(Engine.TryMatchBlocks(box, Engine.GetOtherEditor(box), false, out r, out c));

				return;
			}
			else if (HasRedo)
			{
				statusPanel.SetForwardButtons(false);
				statusPanel.SetBackButtons(false);
			}
		}

		#endregion
	}
}
