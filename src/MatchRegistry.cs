/*
 * Keeps two lists of comparers: diff views between EditorBox pairs and RelationConnectors between
 * XmlGridEditor pairs. Callers use it to look them up, create them, flag them and drop them. A
 * pair is identified by the text of each side (FallbackText or DocumentText) in either order, so a
 * lookup with the editors swapped finds the same entry. AddMatch and AddLink search first and add
 * only when nothing matches, and each sets the split panel's ActiveDiff or PendingDiff while
 * clearing the other. Removal and flag methods select entries by a document's text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

// A collection of diff views and connectors

using TextEditor;
namespace XmlEditor {
	public class MatchRegistry {
		/// <summary>
		/// Diff views are added only by AddMatch.
		/// </summary>
		private List<DiffView> diffViews;
		/// <summary>
		/// Connectors are added only by AddLink.
		/// </summary>
		private List<RelationConnector> connectors;

		public MatchRegistry() {
			diffViews = new List<DiffView>();
			connectors = new List<RelationConnector>();
		}

		/// <summary>
		/// The finalizer empties both lists before dropping them.
		/// </summary>
		~MatchRegistry() {
			ClearAll();
			diffViews = null;
			connectors = null;
		}

		// Clears the registry
		public void ClearAll() {
			diffViews.Clear();
			connectors.Clear();
		}

		/// <summary>
		/// Compares by text, not object identity, so two distinct editors showing the same text
		/// count as the stored pair. An empty list gives false.
		/// </summary>
		public bool ContainsPair(EditorBox leftEditor, EditorBox rightEditor) {
			string leftText = leftEditor.FallbackText;
			string rightText = rightEditor.FallbackText;
			var found = false;
			foreach (DiffView view in diffViews) {
				// Matches only when both sides of an existing view hold the two editors' text, in
				// either order.
				if (view.LeftEditor.FallbackText == leftText && view.RightEditor.FallbackText == rightText || view.LeftEditor.FallbackText == rightText && view.RightEditor.FallbackText == leftText) {
					found = true;
					break;
				}
			}
			return found;
		}

		public bool ContainsPair(XmlGridEditor leftEnd, XmlGridEditor rightEnd) {
			string leftText = leftEnd.DocumentText;
			string rightText = rightEnd.DocumentText;
			var found = false;
			foreach (RelationConnector connector in connectors) {
				// Same both-sides rule as the editor overload, applied to connector ends by
				// document text.
				if (connector.LeftEnd.DocumentText == leftText && connector.RightEnd.DocumentText == rightText || connector.LeftEnd.DocumentText == rightText && connector.RightEnd.DocumentText == leftText) {
					found = true;
					break;
				}
			}
			return found;
		}

		// Returns the diff view for the two editors, in either order
		public DiffView FindMatch(EditorBox leftEditor, EditorBox rightEditor) {
			// Returns the first view in insertion order whose sides match, or null when none does.
			string leftText = leftEditor.FallbackText;
			string rightText = rightEditor.FallbackText;
			DiffView match = null;
			foreach (DiffView view in diffViews) {
				if (view.LeftEditor.FallbackText == leftText && view.RightEditor.FallbackText == rightText || view.LeftEditor.FallbackText == rightText && view.RightEditor.FallbackText == leftText) {
					match = view;
					break;
				}
			}
			return match;
		}

		// Returns the connector for the two editors, in either order
		public RelationConnector FindMatch(XmlGridEditor leftEnd, XmlGridEditor rightEnd) {
			string leftText = leftEnd.DocumentText;
			string rightText = rightEnd.DocumentText;
			RelationConnector match = null;
			foreach (RelationConnector connector in connectors) {
				if (connector.LeftEnd.DocumentText == leftText && connector.RightEnd.DocumentText == rightText || connector.LeftEnd.DocumentText == rightText && connector.RightEnd.DocumentText == leftText) {
					match = connector;
					break;
				}
			}
			return match;
		}

		// Creates or re-uses the diff view for the two editors
		public DiffView AddMatch(SplitEditorPanel splitPanel, EditorBox leftEditor, EditorBox rightEditor, Panel host, out bool existed) {
			// The lookup is by text in either order, so the view found may hold its editors the
			// other way round.
			DiffView view = FindMatch(leftEditor, rightEditor);
			if (view == null) {
				existed = false;
				view = new DiffView(leftEditor, rightEditor, host, false);
				diffViews.Add(view);
			} else {
				existed = true;
				// Order is judged here by object identity, and a swapped view has each snapshot
				// read and written on the opposite side. Example: a view created as (A,B) and
				// called with (B,A) gives swapped true, so storedLeft is view.RightSnapshot.
				var swapped = !ReferenceEquals(view.LeftEditor, leftEditor);
				var storedLeft = swapped ? view.RightSnapshot : view.LeftSnapshot;
				var storedRight = swapped ? view.LeftSnapshot : view.RightSnapshot;
				var currentLeft = leftEditor.LineBuffer.ActiveLine;
				var currentRight = rightEditor.LineBuffer.ActiveLine;
				// A changed active line on either side replaces the stored snapshot and sets
				// Active, flagging the view for a refresh. Unchanged lines leave an existing view
				// as it was.
				if (!ReferenceEquals(currentLeft, storedLeft)) {
					if (swapped) {
						view.RightSnapshot = currentLeft;
					} else {
						view.LeftSnapshot = currentLeft;
					}
					view.Active = true;
				}
				if (!ReferenceEquals(currentRight, storedRight)) {
					if (swapped) {
						view.LeftSnapshot = currentRight;
					} else {
						view.RightSnapshot = currentRight;
					}
					view.Active = true;
				}
			}
			// Both paths make this view the panel's active diff and clear any pending connector.
			splitPanel.ActiveDiff = view;
			splitPanel.PendingDiff = null;
			return view;
		}

		// Creates or re-uses the connector for the two editors
		public RelationConnector AddLink(SplitEditorPanel splitPanel, XmlGridEditor leftEnd, XmlGridEditor rightEnd, Panel host, out bool existed) {
			RelationConnector connector = FindMatch(leftEnd, rightEnd);
			if (connector == null) {
				existed = false;
				// Unlike a DiffView, the connector also receives the split panel.
				connector = new RelationConnector(splitPanel, leftEnd, rightEnd, host);
				connectors.Add(connector);
			} else {
				existed = true;
			}
			// This mirrors AddMatch: the connector goes into PendingDiff and ActiveDiff is
			// cleared. An existing connector is returned without changes.
			splitPanel.ActiveDiff = null;
			splitPanel.PendingDiff = connector;
			return connector;
		}

		// Removes the specified doc's comparers
		public void RemoveByName(string name) {
			// Walks from the end so that removing an entry does not shift the ones still to be
			// visited. Diff views match through each editor's Context text, connectors through
			// their ends' own DocumentText.
			int count = diffViews.Count;
			for (int i = (count - 1); i >= 0; i--) {
				DiffView view = diffViews[i];
				if (view.LeftEditor.Context.DocumentText == name || view.RightEditor.Context.DocumentText == name) {
					diffViews.Remove(view);
				}
			}
			count = connectors.Count;
			for (int j = (count - 1); j >= 0; j--) {
				RelationConnector connector = connectors[j];
				if (connector.LeftEnd.DocumentText == name || connector.RightEnd.DocumentText == name) {
					connectors.Remove(connector);
				}
			}
		}

		// Removes the specified comparers
		public void RemoveEntries(DiffView view, RelationConnector connector) {
			// An argument not held here, such as one already removed, is skipped, so the call is
			// harmless for it.
			if (diffViews.Contains(view)) {
				diffViews.Remove(view);
			}
			if (connectors.Contains(connector)) {
				connectors.Remove(connector);
			}
		}

		// Flags all comparers involving the specified doc
		public void MarkDirtyByName(string name) {
			// Nothing is removed here: diff views touching the document are set Paused, and
			// connectors with either end on it are set Locked.
			int count = diffViews.Count;
			for (int i = (count - 1); i >= 0; i--) {
				DiffView view = diffViews[i];
				if (view.LeftEditor.Context.DocumentText == name || view.RightEditor.Context.DocumentText == name) {
					view.Paused = true;
				}
			}
			count = connectors.Count;
			for (int j = (count - 1); j >= 0; j--) {
				RelationConnector connector = connectors[j];
				if (connector.LeftEnd.DocumentText == name) {
					connector.Locked = true;
				}
				if (connector.RightEnd.DocumentText == name) {
					connector.Locked = true;
				}
			}
		}

		// Notifies the connectors attached to the changed document
		public void MarkChanged(FlowState state) {
			// Each connector end whose document text equals the state's document takes a copy of
			// the state, so a connector with both ends on that document updates both links.
			string name = state.Context.DocumentText;
			int count = connectors.Count;
			for (int i = (count - 1); i >= 0; i--) {
				RelationConnector connector = connectors[i];
				if (connector.LeftEnd.DocumentText == name) {
					connector.LeftLink.CopyFrom(state);
				}
				if (connector.RightEnd.DocumentText == name) {
					connector.RightLink.CopyFrom(state);
				}
			}
		}

		// Flags every diff view for a refresh
		public void MarkAllDirty() {
			// Only diff views are flagged; connectors are left untouched.
			int count = diffViews.Count;
			for (int i = (count - 1); i >= 0; i--) {
				DiffView view = diffViews[i];
				view.Active = true;
			}
		}

	}
}
