/*
 * Pastes copied tree nodes into the selected cells of an XML grid, changing the XML document and
 * the editor's node tree together. TryMatchNodes walks the selected rectangle row by row and picks
 * one child of a paste-root row for each cell, either in column order or mapped to the active
 * group's column names. For each matched cell it calls MergeChildNodes, which removes the selected
 * children of the target (or of its parent) and moves the children of a scratch copy of the source
 * XML in at an anchor node, trimming indentation whitespace. MergeChildNodes then re-parents the
 * pasted tree nodes to match. It may also clone the receiving parent for following same-named
 * source siblings and reports how many it made, so the caller can skip those source children. Both
 * methods share the instance's selection, Scheme, Changes and namespaceManager; TryMatchNodes also
 * reads rootNode.
 */
using System;
using System.Xml;
using System.Numerics;
using System.Windows.Forms;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Management;

namespace XmlEditor
{
    public partial class XmlGridEditor : IDisposable
    {
        /// <summary>
        /// Merges one source node into the grid cell given by target and returns a GroupResult
        /// holding the new focus, the last pasted node and the number of extra sibling copies
        /// created. With singleTarget set, only the child whose cell is target is removed before
        /// the paste. Otherwise every child whose cell is selected is removed. The result is seeded
        /// with the caller's focusNode, so a call that pastes nothing hands back the caller's
        /// earlier focus.
        /// </summary>
        private GroupResult MergeChildNodes(XmlTreeNode target, XmlTreeNode sourceParent,
            XmlTreeNode source, bool singleTarget, XmlTreeNode focusNode) {
            // FocusNode and LastNode are overwritten only for tree nodes actually re-parented
            // below; InsertedCount grows once per extra sibling copy.
            GroupResult result = new GroupResult(focusNode);
            int childCount;
            int sourceIndex = 0;
            // skipMerge stops the structural paste when the receiving node is a text marker or a
            // comment that cannot take the pasted content; validation and the selection update
            // still run.
            bool skipMerge = false;
            // Set when the pasted tree is an attribute; it later lets leading indentation be
            // trimmed even though the stripped scratch copy has no children.
            bool sourceIsAttribute = false;
            int index = 0;
            // Finds the source's position among sourceParent's children, so that later same-named
            // siblings can be fetched by index in the repeat loop. If source is not among them,
            // sourceIndex stays 0. Example: source as the third child gives sourceIndex 2.
            foreach (XmlTreeNode sibling in sourceParent.ChildrenOrEmpty) {
                if (sibling == source) {
                    sourceIndex = index;
                    break;
                }
                index++;
            }
            // An attribute text target is renamed to the source's label and its XML rebuilt before
            // the main merge.
            if (target.IsAttribute & target.IsTextNode) {
                target.Name = source.Label();
                target.IsModified = true;
                target.WriteToXmlNode(Scheme, Changes, namespaceManager);
            }
            skipMerge = false;
            // Attribute targets stop after the rename above; everything below applies only to
            // element-like targets.
            if (!target.IsAttribute) {
                // A placeholder takes the source's label as its name, the same way an attribute
                // text target does above.
                if (target.IsPlaceholder) {
                    target.Name = source.Label();
                    target.IsModified = true;
                    target.WriteToXmlNode(Scheme, Changes, namespaceManager);
                }
                // Marked targets receive nothing; a placeholder has already been renamed and is
                // not merged further.
                if (!target.IsMarked & !target.IsPlaceholder) {
                    XmlTreeNode parent;
                    bool usesParent;
                    // A target with SourceIndex >= 0 receives the paste itself and has its
                    // Original link cleared. Any other target passes the paste to its tree parent,
                    // and usesParent then keeps the pasted tree's collapsed state from being
                    // copied onto that parent.
                    if (target.SourceIndex >= 0) {
                        usesParent = false;
                        parent = target;
                        parent.Original = null;
                    }
                    else {
                        usesParent = true;
                        parent = target.Parent;
                    }
                    XmlNode pasted;
                    XmlTreeNode pastedTree;
                    // Without source XML there is no scratch copy, so the XML insertion loop below
                    // moves nothing and only the tree side changes.
                    if (source.XmlNode == null) {
                        pasted = null;
                        pastedTree = source.AppendNodeCopyWithText(pasted);
                    }
                    else {
                        // The copy is a scratch node whose children are moved one by one into the
                        // document below, so the source's own XML is left where it is.
                        pasted = UiHelper.CopyNode(source.XmlNode);
                        pastedTree = source.AppendNodeCopyWithText(pasted);
                        // For an attribute pasted tree, the XML children of the scratch copy are
                        // removed so that only the node itself is merged.
                        if (pastedTree.IsAttribute) {
                            sourceIsAttribute = true;
                            while (pasted.HasChildNodes) {
                                pasted.RemoveChild(pasted.FirstChild);
                            }
                        }
                    }
                    // A text-marker receiver only copies the text of a pasted tree with exactly
                    // one text child onto the target's name. Nothing is merged structurally,
                    // whether or not that text was copied.
                    if (parent.SourceIndex >= 0 && parent.IsTextMarker) {
                        if (pastedTree.ChildCount == 1 &&
                            pastedTree.Children[0].IsTextNode) {
                            target.Name = pastedTree.Children[0].Name;
                            target.IsModified = true;
                            target.WriteToXmlNode(Scheme, Changes, namespaceManager);
                        }
                        skipMerge = true;
                    }
                    // A comment receiver accepts only comment content. When the pasted tree has
                    // one child, that child's children are checked; otherwise the pasted tree's
                    // own children are checked. Any non-comment cancels the merge. Example: one
                    // pasted child whose children are [Comment, Element] sets skipMerge.
                    if (parent.SourceIndex >= 0 &&
                        parent.NodeType == XmlNodeType.Comment) {
                        if (pastedTree.ChildCount == 1) {
                            foreach (XmlTreeNode commentChild in
                                pastedTree.Children[0].ChildrenOrEmpty) {
                                if (commentChild.NodeType != XmlNodeType.Comment) {
                                    skipMerge = true;
                                    break;
                                }
                            }
                        } else {
                            foreach (XmlTreeNode commentChild in pastedTree.ChildrenOrEmpty) {
                                if (commentChild.NodeType != XmlNodeType.Comment) {
                                    skipMerge = true;
                                    break;
                                }
                            }
                        }
                    }
                    // When the receiver belongs to a group, every other member is removed from
                    // both the XML and the tree, so the paste replaces the whole group with the
                    // single receiver.
                    if (parent.IsInGroup & !skipMerge) {
                        var group =
                            parent.Group;
                        int memberCount =
                            group.Members.Count;
                        for (int memberIndex = 0; memberIndex < memberCount;
                            memberIndex++) {
                            var member =
                                group.Members[memberIndex];
                            if (member != parent) {
                                UiHelper.RemoveXmlNode(
                                    member.XmlNode,
                                    member.PrecedingXmlNode,
                                    member.NextSibling);
                                member.Parent.RemoveChildAt(
                                    member.IndexInParent);
                            }
                        }
                    }
                    if (!skipMerge) {
                        // The target writes its XML first; if the receiver still has none
                        // afterwards, the next block either clears text or builds the missing XML.
                        if (parent.XmlNode == null) {
                            target.WriteToXmlNode(Scheme, Changes, namespaceManager);
                        }
                        if (parent.XmlNode == null) {
                            // A newly created receiver with nothing to paste gets its text
                            // emptied, either its own name when it is a text node or its only text
                            // child's name, instead of having XML built. In every other case
                            // missing XML nodes are created, in JSON mode when IsJsonMode is set.
                            if (parent.IsCreated && pasted == null) {
                                if (parent.IsTextNode) {
                                    parent.Name = "";
                                } else if (parent.ChildCount == 1 &&
                                           parent.Children[0].IsTextNode) {
                                    parent.Children[0].Name = "";
                                }
                            } else {
                                parent.CreateMissingXmlNodes(IsJsonMode);
                            }
                        }
                        XmlNode parentXml = parent.XmlNode;
                        // If the receiver still has no XML, nothing is inserted, but validation
                        // and the selection update below still run.
                        if (parentXml != null) {
                            // Removal-scan state. removing carries over from child to child until
                            // a rule resets it. anchor is the XML node that pasted children go
                            // after (insertAfter) or before. trailing is the first kept node after
                            // a removed run, or its indentation. insertIndex is the matching
                            // position in the tree.
                            bool removing = false;
                            XmlNode anchor = null;
                            XmlNode trailing = null;
                            int insertIndex = -1;
                            bool removedAny = false, insertAfter = false;
                            childCount = parent.ChildCount;
                            // Removes the children to be replaced and picks the anchor. After a
                            // removal, childIndex and childCount are both decremented so the child
                            // that slides into the freed slot is checked next and the loop still
                            // stops at the new end.
                            for (int childIndex = 0; childIndex < childCount; childIndex++) {
                                XmlTreeNode child = parent.Children[childIndex];
                                XmlTreeNode cellNode = child;
                                int row = child.Row;
                                int column = child.Column;
                                // A grouped child has no cell of its own, so its group header's
                                // cell decides whether it is selected.
                                if (child.IsInGroup) {
                                    cellNode = child.Group.Header;
                                    row = cellNode.Row;
                                    column = cellNode.Column;
                                }
                                // A child not shown in the grid (row < 0) is located through the
                                // receiver's group column for its SourceIndex. If it is still
                                // off-grid while the receiver is last in the document and the
                                // receiver's cell is selected, removal is switched on.
                                if (row < 0) {
                                    if (child.SourceIndex >= 0) {
                                        if (parent.Group != null) {
                                            cellNode =
                                                parent.Group.GetColumnNode(
                                                    child.SourceIndex);
                                            row = cellNode.Row;
                                            column = cellNode.Column;
                                        }
                                        if (row < 0 && parent.IsLastInDocument &&
                                            selection.IsCellSelected(parent.Row,
                                                                     parent.Column)) {
                                            removing = true;
                                        }
                                    } else if (parent.IsLastInDocument &&
                                               selection.IsCellSelected(
                                                   parent.Row,
                                                   parent.Column)) {
                                        removing = true;
                                    }
                                }
                                // In singleTarget mode only the target's cell is removed.
                                // Otherwise a selected cell turns removal on and an unselected
                                // last-in-document child turns it off. Any other child keeps the
                                // previous value, so a hidden child right after a selected one is
                                // removed with it.
                                if (singleTarget) {
                                    if (cellNode == target) {
                                        removing = true;
                                    } else {
                                        removing = false;
                                    }
                                } else if (selection.IsCellSelected(row, column)) {
                                    removing = true;
                                } else if (child.IsLastInDocument) {
                                    removing = false;
                                }
                                if (removing) {
                                    // Even with removing on, a child is kept when its cell is
                                    // unselected, it is last in the document and the mode is not
                                    // singleTarget.
                                    if (selection.IsCellSelected(row, column) ||
                                        !child.IsLastInDocument || singleTarget) {
                                        XmlTreeNode removed = child;
                                        var removedXml =
                                            removed.XmlNode;
                                        // A marked child without XML stands for its first child,
                                        // whose XML is removed instead.
                                        if (removedXml == null && child.IsMarked &&
                                            child.ChildCount > 0) {
                                            removed =
                                                child.Children[0];
                                            removedXml =
                                                removed.XmlNode;
                                        }
                                        if (removedXml != null) {
                                            // For a direct XML child, the indentation of the first
                                            // removed child becomes an after-anchor, so the paste
                                            // takes over its place in the text layout; indentation
                                            // before later removed children is deleted. Example:
                                            // in "\n  <a/>\n  <b/>\n  <c/>", removing a and b
                                            // keeps the whitespace before a as anchor, drops the
                                            // whitespace before b and leaves "\n  \n  <c/>" until
                                            // the paste lands after the anchor.
                                            if (removedXml.ParentNode == parentXml) {
                                                var indent = removed.PrecedingXmlNode;
                                                if (indent != null &&
                                                    UiHelper.IsWhitespace(indent)) {
                                                    if (!removedAny) {
                                                        anchor = indent;
                                                        insertIndex = childIndex;
                                                        insertAfter = true;
                                                    } else if (indent != anchor) {
                                                        indent.ParentNode.RemoveChild(
                                                            indent);
                                                    }
                                                }

                                                parentXml.RemoveChild(removedXml);
                                                removedAny = true;
                                            } else if (child.IsAttribute) {
                                                XmlAttribute attribute =
                                                    parentXml.Attributes.GetNamedItem(child.Name)
                                                        as
                                                        XmlAttribute;
                                                if (attribute != null) {
                                                    parentXml.Attributes
                                                        .Remove(attribute);
                                                }
                                            }
                                        } else {
                                            // A removed child without XML still counts as a
                                            // removal, so anchor and trailing bookkeeping treat
                                            // the gap the same way.
                                            removedAny = true;
                                        }
                                        // The tree side mirrors the XML removal; a grouped
                                        // receiver left with no children is detached from its
                                        // group.
                                        parent.RemoveChildAt(childIndex);
                                        if (parent.IsInGroup && parent.ChildCount == 0) {
                                            parent.Group = null;
                                        }
                                        childCount--;
                                        childIndex--;
                                        continue;
                                    }
                                }
                                // Until something is removed, each kept child becomes the anchor,
                                // so the paste lands after the last kept child before the gap. If
                                // the first removed child had no whitespace indentation, the first
                                // kept child after the gap becomes a before-anchor. Example:
                                // children [x, y(selected), z] with indentation: x sets anchor x
                                // and insertIndex 1; removing y makes its indentation the anchor
                                // at insertIndex 1; z becomes trailing.
                                if (!child.IsAttribute) {
                                    if (!removedAny || anchor == null) {
                                        // A kept child without XML writes it first, because the
                                        // anchor must be an existing XML node.
                                        if (child.XmlNode == null) {
                                            child.WriteToXmlNode(Scheme, Changes, namespaceManager);
                                        }
                                        anchor = child.XmlNode;
                                        if (!removedAny) {
                                            insertIndex = childIndex + 1;
                                        } else {
                                            insertIndex = childIndex;
                                        }
                                        insertAfter = !removedAny;
                                    }
                                    // trailing records what follows the removed run, preferring
                                    // its indentation, so duplicate whitespace at the end of the
                                    // paste can be dropped.
                                    if (removedAny && trailing == null) {
                                        if (child.XmlNode == null) {
                                            child.WriteToXmlNode(Scheme, Changes, namespaceManager);
                                        }
                                        trailing = child.XmlNode;
                                        if (child.PrecedingXmlNode != null &&
                                            UiHelper.IsWhitespace(child.PrecedingXmlNode)) {
                                            trailing = child.PrecedingXmlNode;
                                        }
                                    }
                                }
                            }
                            // With every XML child gone, the anchor is cleared so pasted children
                            // are appended.
                            if (!parentXml.HasChildNodes) {
                                anchor = null;
                            }
                            XmlTreeNode firstInserted = null;
                            XmlTreeNode nextSource;
                            // Runs once per pasted source, and again for each following same-named
                            // source sibling, which gets a fresh clone of the receiver's XML.
                            do {
                                XmlNode grandParent = parentXml.ParentNode;
                                // atTop holds when the receiver's XML sits directly under the
                                // document or has no parent. At top level, text markers are
                                // unwrapped and sibling repetition is disabled.
                                bool atTop = grandParent == UiHelper.GetOwnerDocument(parentXml) |
                                             grandParent == null;
                                if (anchor != null) {
                                    // When inserting after a whitespace anchor while the paste
                                    // starts with whitespace (or is an attribute), the anchor
                                    // whitespace is removed so indentation is not doubled, and the
                                    // anchor steps back to the node before it. If that leaves no
                                    // anchor and no trailing, a trailing whitespace child at the
                                    // end of the receiver is removed as well.
                                    if (insertAfter && pasted != null && (pasted.HasChildNodes | sourceIsAttribute)) {
                                        if (UiHelper.IsWhitespaceNode(pasted.FirstChild) ||
                                            sourceIsAttribute) {
                                            if (UiHelper.IsWhitespace(anchor)) {
                                                XmlNode previousXml = anchor.PreviousSibling;
                                                if (anchor == trailing) {
                                                    trailing = null;
                                                }
                                                parentXml.RemoveChild(anchor);
                                                anchor = previousXml;
                                                if (anchor == null && trailing == null &&
                                                    parentXml.HasChildNodes &&
                                                    UiHelper.IsWhitespace(parentXml.LastChild)) {
                                                    parentXml.RemoveChild(parentXml.LastChild);
                                                }
                                            }
                                        }
                                    }
                                }
                                // The same de-duplication at the end: if the paste ends in
                                // whitespace, the trailing whitespace is removed, or otherwise the
                                // receiver's last whitespace child, unless that last child is the
                                // after-anchor itself.
                                if (parentXml.HasChildNodes && pasted != null && pasted.HasChildNodes) {
                                    if (trailing != null) {
                                        if (UiHelper.IsWhitespaceNode(pasted.LastChild) &&
                                            UiHelper.IsWhitespace(trailing)) {
                                            parentXml.RemoveChild(trailing);
                                            trailing = null;
                                        }
                                    } else if (UiHelper.IsWhitespaceNode(pasted.LastChild) &&
                                               UiHelper.IsWhitespace(parentXml.LastChild)) {
                                        if (!insertAfter || parentXml.LastChild != anchor) {
                                            parentXml.RemoveChild(parentXml.LastChild);
                                        }
                                    }
                                }
                                // With no anchor but existing children, pasted nodes go before the
                                // first child.
                                if (anchor == null && parentXml.HasChildNodes) {
                                    anchor = parentXml.FirstChild;
                                    insertAfter = false;
                                }
                                // Value-carrying receivers, such as text or attribute nodes, take
                                // the pasted node's value directly.
                                if (parentXml.Value != null && pasted != null && pasted.Value != null) {
                                    parentXml.Value = pasted.Value;
                                }
                                // Each pass moves the scratch copy's first child into the
                                // receiver, so the loop ends once the copy is empty. An
                                // after-anchor advances to each moved node so order is kept;
                                // before-inserts against a fixed anchor keep order naturally. If
                                // an append throws, that child is dropped from the copy so the
                                // loop still ends.
                                while (pasted != null && pasted.HasChildNodes) {
                                    if (anchor == null) {
                                        try {
                                            parentXml.AppendChild(pasted.FirstChild);
                                        } catch (Exception) {
                                            pasted.RemoveChild(pasted.FirstChild);
                                        }
                                    } else if (insertAfter) {
                                        XmlNode moved = pasted.FirstChild;
                                        parentXml.InsertAfter(pasted.FirstChild, anchor);
                                        anchor = moved;
                                    } else {
                                        parentXml.InsertBefore(pasted.FirstChild, anchor);
                                    }
                                }
                                // Set when a non-attribute node is inserted with shifting, which
                                // requires IndexInParent to be renumbered afterwards.
                                bool reindex = false;
                                // Moves the pasted tree's children under the receiver to mirror
                                // the XML move.
                                foreach (XmlTreeNode pastedChild in pastedTree.ChildrenOrEmpty) {
                                    XmlTreeNode node = pastedChild;
                                    // An attribute text node is replaced by its owning attribute
                                    // node; one with no parent is skipped.
                                    if (node.IsAttribute & node.IsTextNode) {
                                        node = node.Parent;
                                        if (node == null) {
                                            continue;
                                        }
                                    }
                                    // At top level a text marker is unwrapped to its first child.
                                    if (atTop && node.IsTextMarker && node.ChildCount > 0) {
                                        node = pastedChild.Children[0];
                                    }
                                    // Both values are overwritten on each pass, so they end on the
                                    // last pasted child. Focus descends into a text marker's
                                    // single text child so that the text cell is focused.
                                    result.LastNode = node;
                                    XmlTreeNode focus = node;
                                    if (focus.IsTextMarker && focus.ChildCount == 1 &&
                                        focus.Children[0].IsTextNode) {
                                        focus = focus.Children[0];
                                    }
                                    result.FocusNode = focus;
                                    node.Parent = parent;
                                    // Attributes still pointing at the scratch copy are unbound
                                    // and marked modified, so they build their own XML later.
                                    if (node.IsAttribute && node.XmlNode == pasted) {
                                        node.XmlNode = null;
                                        node.PrecedingXmlNode = null;
                                        node.IsModified = true;
                                        foreach (XmlTreeNode grandChild in node.ChildrenOrEmpty) {
                                            if (grandChild.XmlNode == pasted) {
                                                grandChild.XmlNode = null;
                                                grandChild.PrecedingXmlNode = null;
                                                grandChild.IsModified = true;
                                            }
                                        }
                                    }
                                    bool merged = false;
                                    // A pasted attribute node whose name matches an existing
                                    // attribute overwrites that attribute's value instead of
                                    // adding a duplicate.
                                    if (node.IsAttribute && !node.IsTextNode) {
                                        int attributeIndex = parent.IndexOfAttribute(node.Name);
                                        if (attributeIndex >= 0) {
                                            XmlTreeNode existing = parent.Children[attributeIndex];
                                            // The value is copied only when both sides have
                                            // exactly one child, but the attribute counts as
                                            // merged either way and is not inserted again.
                                            if (existing.ChildCount == 1 && node.ChildCount == 1) {
                                                existing.Children[0].Name = node.Children[0].Name;
                                                existing.Children[0].IsModified = true;
                                            }
                                            merged = true;
                                        }
                                    }
                                    if (!merged) {
                                        // Without an anchor, attributes are inserted at
                                        // AttributeCount and other nodes at index -1; the first
                                        // such node is remembered for the whitespace link below.
                                        if (anchor == null) {
                                            if (node.IsAttribute) {
                                                // Attribute nodes are inserted after the existing
                                                // attributes, keeping attributes ahead of other
                                                // children.
                                                parent.InsertChildAt(parent.AttributeCount, node, false);
                                            } else {
                                                parent.InsertChildAt(-1, node, false);
                                            }
                                            if (firstInserted == null) {
                                                firstInserted = node;
                                            }
                                        } else {
                                            // Recorded before the insert, so firstInserted is the
                                            // existing child now at insertIndex, which the pasted
                                            // node is placed ahead of; its preceding-whitespace
                                            // link is recomputed below.
                                            if (insertIndex >= 0 && insertIndex < parent.ChildCount &&
                                                firstInserted == null) {
                                                firstInserted = parent.Children[insertIndex];
                                            }
                                            if (node.IsAttribute) {
                                                parent.InsertChildAt(parent.AttributeCount, node, false);
                                            } else {
                                                reindex = true;
                                                parent.InsertChildAt(insertIndex, node, true);
                                            }
                                            // Each insert advances insertIndex so the next pasted
                                            // node follows the previous one. An index of -1
                                            // becomes 0 and then 1.
                                            if (insertIndex == -1) {
                                                insertIndex = 0;
                                            }
                                            insertIndex++;
                                        }
                                        // When the scheme removes empty elements, an empty text
                                        // node is marked. If it is its parent's only child, the
                                        // parent is marked too, and the parent's XML is removed
                                        // and unbound.
                                        if (Scheme.RemoveEmptyElements && node.IsTextNode &&
                                            node.Name.Length == 0) {
                                            node.SetMarkedState(Scheme.RemoveEmptyElements);
                                            if (node.Parent.ChildCount == 1) {
                                                node.Parent.SetMarkedState(Scheme.RemoveEmptyElements);
                                                XmlNode emptyXml = node.Parent.XmlNode;
                                                if (emptyXml != null) {
                                                    UiHelper.RemoveXmlNode(emptyXml,
                                                        node.Parent.PrecedingXmlNode,
                                                        node.Parent.NextSibling);
                                                    node.Parent.XmlNode = null;
                                                    node.Parent.PrecedingXmlNode = null;
                                                }
                                            }
                                        }
                                    }
                                }
                                // Renumbers IndexInParent from 0 in order, because a shifting
                                // insert moved later siblings.
                                if (reindex) {
                                    int position = 0;
                                    foreach (XmlTreeNode indexedChild in parent.ChildrenOrEmpty) {
                                        indexedChild.IndexInParent = position++;
                                    }
                                }
                                // firstInserted's PrecedingXmlNode is recomputed from its previous
                                // sibling: it is the whitespace right after that sibling's XML if
                                // there is any, otherwise that XML itself. For an attribute
                                // sibling, the attribute's first child XML is used. With no
                                // previous sibling or no XML, the link stays null.
                                if (firstInserted != null) {
                                    firstInserted.PrecedingXmlNode = null;
                                    XmlTreeNode previous = firstInserted.PreviousSibling;
                                    if (previous != null) {
                                        XmlNode previousXml = previous.XmlNode;
                                        if (previousXml != null) {
                                            if (previous.IsAttribute && previousXml.HasChildNodes) {
                                                previousXml = previousXml.ChildNodes[0];
                                            }
                                            if (UiHelper.IsWhitespace(previousXml.NextSibling)) {
                                                firstInserted.PrecedingXmlNode = previousXml.NextSibling;
                                            } else {
                                                firstInserted.PrecedingXmlNode = previousXml;
                                            }
                                        }
                                    }
                                }
                                // Only when the target received the paste itself does it take over
                                // the pasted tree's collapsed state.
                                if (!usesParent) {
                                    parent.IsCollapsed = pastedTree.IsCollapsed;
                                }
                                nextSource = source.NextSibling;
                                if (nextSource != null) {
                                    // Following siblings with the same name and attribute flag,
                                    // below the top level, are pasted into fresh copies of the
                                    // parent, each placed after the previous one with the source's
                                    // indentation and with its attributes cleared.
                                    if (nextSource.Name == source.Name &&
                                        nextSource.IsAttribute == source.IsAttribute && !atTop) {
                                        // Steps to the next source by index in sourceParent,
                                        // replacing the scratch copy and pasted tree that the next
                                        // loop pass merges.
                                        sourceIndex++;
                                        source = sourceParent.Children[sourceIndex];
                                        pasted = source.XmlNode == null ? null : UiHelper.CopyNode(source.XmlNode);
                                        pastedTree = source.AppendNodeCopyWithText(pasted);
                                        XmlNode insertPoint = parentXml;
                                        XmlNode sourceIndent = source.PrecedingXmlNode;
                                        // The next source's own indentation is cloned and placed
                                        // after the current receiver XML, and the new sibling goes
                                        // after that clone, which reproduces the source's layout.
                                        if (sourceIndent != null && UiHelper.IsWhitespace(sourceIndent)) {
                                            insertPoint = sourceIndent.Clone();
                                            parentXml.ParentNode.InsertAfter(insertPoint, parentXml);
                                        }
                                        // A shallow clone keeps the element name but no children;
                                        // its attributes are cleared so the next paste supplies
                                        // them.
                                        XmlNode siblingXml = parentXml.CloneNode(false);
                                        if (siblingXml.Attributes != null) {
                                            siblingXml.Attributes.RemoveAll();
                                        }
                                        parentXml.ParentNode.InsertAfter(siblingXml, insertPoint);
                                        parentXml = siblingXml;
                                        // With no anchor and an empty clone, the next pass appends
                                        // pasted children into the new sibling.
                                        anchor = null;
                                        // A tree node mirroring the new XML sibling is inserted
                                        // right after the receiver and becomes the new receiver;
                                        // InsertedCount tells the caller how many source children
                                        // were consumed this way.
                                        XmlTreeNode siblingNode = new XmlTreeNode(parent, false);
                                        siblingNode.Original = parent.Original;
                                        siblingNode.XmlNode = parentXml;
                                        siblingNode.PrecedingXmlNode = insertPoint;
                                        parent.Parent.InsertChildAt(parent.IndexInParent + 1, siblingNode, false);
                                        parent = siblingNode;
                                        result.LastNode = siblingNode;
                                        result.InsertedCount++;
                                    } else {
                                        nextSource = null;
                                    }
                                }
                            } while (nextSource != null);
                        }
                    }
                    // Runs whether or not the merge happened. The selection area is refreshed
                    // around the receiver's span unless in singleTarget mode or off-grid, in which
                    // case the target's own cell span is used when it is on the grid.
                    ValidateNodes(parent);
                    if (parent.Row >= 0 && !singleTarget) {
                        selection.UpdateArea(parent.Row,
                                             parent.Column,
                                             parent.RowSpan,
                                             parent.ColumnSpan, parent);
                    } else if (target.Row >= 0 &&
                               target.Column >= 0) {
                        selection.UpdateArea(target.Row,
                                             target.Column,
                                             target.RowSpan,
                                             target.ColumnSpan, target);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Pastes the children of pasteRoot into the selected cells and returns true once cells
        /// have been walked. It returns false before changing anything when pasteRoot is null or
        /// has no children, when there is no node at the anchor row and start column, or when that
        /// cell's XML is a document-level node other than an allowed document element. focusNode
        /// ends as the focus from the last grid row that merged, at its rightmost target column.
        /// </summary>
        private bool TryMatchNodes(XmlTreeNode pasteRoot, bool allowDocumentElement,
                                   out XmlTreeNode focusNode) {
            XmlTreeNode cell, sourceChild, sourceRow;
            XmlNode cellXml;
            string previousKey, key;
            bool matched, rowMatched;
            bool mapColumns = false;
            int sourceChildCount;
            int sourceRowIndex = 0;
            focusNode = null;
            if (pasteRoot == null) {
                return false;
            }
            if (pasteRoot.ChildCount == 0) {
                return false;
            }
            cell = selection.GetNode(
                selection.AnchorRow,
                selection.StartColumn);
            if (cell == null) {
                return false;
            }
            cellXml = cell.XmlNode;
            if (cellXml != null) {
                // A cell whose XML sits directly under the document, or has no parent, is accepted
                // only when it is the document element and allowDocumentElement is set.
                if (cellXml.ParentNode == null || cellXml.ParentNode ==
                    UiHelper.GetOwnerDocument(cellXml)) {
                    if (!allowDocumentElement || cellXml !=
                        cellXml.OwnerDocument.DocumentElement) {
                        return false;
                    }
                }
            }
            int childIndex, focusColumn;
            List<string> columnKeys = new List<string>();
            List<int> columnPositions = new List<int>();
            List<int[]> childColumns = new List<int[]>();
            // Builds column keys from the active group's layout. Each change of column group
            // across the selected columns records that group's name and the first grid column
            // where it starts. Example: selected columns 5 to 8 in groups 0, 0, 1, 2 give keys
            // Names[0], Names[1], Names[2] at positions 5, 7, 8.
            if (selection.ActiveGroup != null) {
                var header =
                    selection.ActiveGroup.Header;
                if (header != null) {
                    var layout =
                        header.LayoutSource;
                    if (layout != null) {
                        int previousGroup = -1;
                        for (int column = selection.StartColumn;
                            column <=
                            selection.EndColumn; column++) {
                            int group =
                                layout.GetColumnGroup(column - header.Column -
                                                      1);
                            if (group != previousGroup) {
                                columnKeys.Add(selection.ActiveGroup
                                                   .Names[group]);
                                columnPositions.Add(column);
                            }

                            previousGroup = group;
                        }
                    }
                }
                int keyCount = columnKeys.Count;
                if (keyCount > 0) {
                    mapColumns = true;
                    int found,
                        keyIndex;
                    int[] columns;
                    int position;
                    // Maps each paste row's children to grid columns by key; consecutive children
                    // with the same key share the previous child's column. One unknown key turns
                    // mapping off for the whole paste. Scanning a row stops once as many keys have
                    // been found as there are column keys, leaving later entries at their default
                    // 0.
                    foreach (XmlTreeNode row in
                        pasteRoot.ChildrenOrEmpty) {
                        found = 0;
                        previousKey = null;
                        columns =
                            new int[row.ChildCount];
                        position = 0;
                        foreach (XmlTreeNode child in
                            row.ChildrenOrEmpty) {
                            // Keys are built the same way as the group's column names; the key is
                            // compared directly against them.
                            if (child.IsTextNode) {
                                // Text children and attribute children get keys that cannot clash
                                // with an element name ("<Text>" and a ">" prefix), matching the
                                // table's column names.
                                key = "<Text>";
                            } else {
                                key = (child.IsAttribute
                                    ? ">"
                                    : "") + child.Name;
                            }
                            if (previousKey != key) {
                                keyIndex = columnKeys.IndexOf(key);
                                if (keyIndex < 0) {
                                    mapColumns = false;
                                    break;
                                }
                                columns[position] = columnPositions[keyIndex];
                                found++;
                                if (found >= keyCount) {
                                    break;
                                }
                            } else {
                                columns[position] = columns[position - 1];
                            }
                            previousKey = key;
                            position++;
                        }
                        if (!mapColumns) {
                            break;
                        }
                        childColumns.Add(columns);
                    }
                }
            }
            // Counts runs of consecutive equal keys in the first paste row. Example: children [a,
            // a, b] give keyChanges 2. A single paste row with at most one run turns column
            // mapping off.
            int rowCount = pasteRoot.ChildCount;
            int keyChanges = 0;
            previousKey = null;
            if (rowCount > 0) {
                foreach (XmlTreeNode child in
                    pasteRoot.Children[0].ChildrenOrEmpty) {
                    if (child.IsTextNode) {
                        key = "<Text>";
                    } else {
                        key = (child.IsAttribute ? ">" : "") +
                              child.Name;
                    }
                    if (previousKey != key) {
                        keyChanges++;
                    }
                    previousKey = key;
                }
            }
            if (rowCount <= 1 && keyChanges <= 1) {
                mapColumns = false;
            }
            // Counts selected grid rows, or, inside an expanded group, the number of layout lines
            // the selection spans, measured from two rows below the header.
            int selectedRows = selection.EndRow -
                               selection.StartRow + 1;
            if (selection.ActiveGroup != null) {
                var header =
                    selection.ActiveGroup.Header;
                if (header != null && !header.IsCollapsed) {
                    var firstGroup =
                        header.LayoutSource
                            .IndexOfLine(selection.StartRow -
                                         header.Row -
                                         2);
                    var lastGroup =
                        header.LayoutSource
                            .IndexOfLine(selection.EndRow -
                                         header.Row -
                                         2);
                    selectedRows = lastGroup - firstGroup + 1;
                }
            }
            int gridRow, gridColumn, targetColumn;
            GroupResult merge;
            // sourceRowIndex advances only after a grid row merged something. Past the last paste
            // row it wraps to 0 when there is one paste row or when selectedRows is a multiple of
            // rowCount; otherwise the remaining grid rows get no source. Example: 3 paste rows
            // into 6 selected rows paste twice, but into 4 rows the fourth gets nothing.
            for (gridRow = selection.StartRow;
                gridRow <= selection.EndRow; gridRow++) {
                if (sourceRowIndex >= rowCount) {
                    if (rowCount == 1) {
                        sourceRowIndex = 0;
                    }
                    if (selectedRows % rowCount == 0) {
                        sourceRowIndex = 0;
                    }
                }
                if (sourceRowIndex < rowCount) {
                    sourceRow = pasteRoot.Children[sourceRowIndex];
                    sourceChildCount = sourceRow.ChildCount;
                    childIndex = 0;
                }
                else {
                    sourceRow = null;
                    sourceChildCount = 0;
                    childIndex = -1;
                }
                rowMatched = false;
                focusColumn = -1;
                // childIndex walks the current source row's children across the columns; setting
                // gridColumn to EndColumn before continue ends the row.
                for (gridColumn = selection.StartColumn;
                    gridColumn <= selection.EndColumn; gridColumn++) {
                    matched = false;
                    cell = selection.GetNode(gridRow, gridColumn);
                    if (cell != null) {
                        // A cell at the first column whose own row is not selected there, such as
                        // one spanning in from above, is skipped.
                        if (gridColumn == selection.StartColumn &&
                            !selection.IsCellSelected(cell.Row, gridColumn)) {
                            continue;
                        }

                        // In the first selected row, a grouped cell with SourceIndex >= 0 ends
                        // that row's walk without merging.
                        if (gridRow == selection.StartRow &&
                            cell.IsInGroup && cell.SourceIndex >= 0) {
                            gridColumn = selection.EndColumn;
                            continue;
                        }
                    }
                    // A single paste row whose children all share one key repeats them across the
                    // columns. Example: two same-named children across five columns wrap back to
                    // childIndex 0 after the second.
                    if (childIndex >= sourceChildCount && rowCount == 1 && keyChanges == 1) {
                        childIndex = 0;
                    }
                    if (childIndex >= 0 && childIndex < sourceChildCount) {
                        sourceChild = sourceRow.Children[childIndex];
                    } else {
                        gridColumn = selection.EndColumn;
                        continue;
                    }
                    targetColumn = gridColumn;
                    if (mapColumns) {
                        targetColumn = childColumns[sourceRowIndex][childIndex];
                    }
                    // The mapped target column must itself be selected; otherwise the source child
                    // is not consumed and childIndex stays put.
                    if (selection.IsCellSelected(gridRow, targetColumn)) {
                        cell = selection.GetNode(gridRow, targetColumn);
                        if (cell != null) {
                            // Only the cell's top-left position matches, so a cell spanning
                            // several grid positions is merged once.
                            if (cell.Row == gridRow &&
                                cell.Column == targetColumn) {
                                matched = true;
                            }
                            if (matched) {
                                // When the target is the document element and the source child has
                                // more than one child, the paste moves up a level: the whole
                                // source row is merged, with its parent as the source parent.
                                if (cell.XmlNode ==
                                    UiHelper.GetOwnerDocument(rootNode.XmlNode)
                                            .DocumentElement && sourceChild.ChildCount > 1) {
                                    sourceChild = sourceChild.Parent;
                                    sourceRow = sourceRow.Parent;
                                }
                                merge = MergeChildNodes(cell, sourceRow, sourceChild, false,
                                                        focusNode);
                                // A later merge at the same or a greater target column replaces
                                // the focus; focusColumn resets each row.
                                if (focusColumn <= targetColumn) {
                                    focusNode = merge.FocusNode;
                                    focusColumn = targetColumn;
                                }
                                // Skips the source children already pasted as sibling copies; the
                                // increment below then moves past the merged child itself.
                                childIndex += merge.InsertedCount;
                            }
                        }
                    }
                    if (matched) {
                        childIndex++;
                    }
                    rowMatched |= matched;
                }
                // A grid row with no match does not consume a paste row, so the next grid row
                // retries the same source row.
                if (rowMatched) {
                    sourceRowIndex++;
                }
            }
            return true;
        }
    }
}
