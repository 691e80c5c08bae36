/*
 * Builds lists of script command strings that describe the editor's current cell and selection,
 * together with recorded key presses, and reads typed settings from XML configuration nodes.
 * CommandBuilder takes a snapshot of several nodes from the editor's GridModel in LoadRange and
 * turns them into commands in BuildCommands. ShortcutCommands owns one builder and stores
 * key-press commands, and TakeCommands returns the builder's output followed by those key commands
 * and then clears both. Because TakeCommands resets the builder, LoadRange or ClearAll must run
 * again before the next batch. XmlSettingsReader stands apart: each getter selects a child by name
 * and returns the caller's default when that child is missing or its text does not parse.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace XmlEditor
{
    // Подготовка команд скрипта для текущего положения в редакторе
    internal class CommandBuilder
    {
        /// <summary>
        /// Node under the current row and column; every command branch starts from it, and
        /// BuildCommands adds nothing while it is null.
        /// </summary>
        private XmlTreeNode editNode;
        private XmlTreeNode infoNode;
        /// <summary>
        /// Start of the model's selected range; it is only compared and emitted in the branch where
        /// withNode is null.
        /// </summary>
        private XmlTreeNode originalNode;
        /// <summary>
        /// Node at the anchor row but in the current column, so it always shares editNode's column.
        /// </summary>
        private XmlTreeNode backupNode;
        /// <summary>
        /// End of the model's selected range; when it is set, it takes precedence over backupNode
        /// and originalNode in BuildCommands.
        /// </summary>
        private XmlTreeNode withNode;

        // Редактор
        private XmlGridEditor editor;

        // Результирующие команды
        private List<string> commands;

        /// <summary>
        /// With a null editor the fields stay null and the list stays empty, so GetCommands returns
        /// an empty list.
        /// </summary>
        public CommandBuilder(XmlGridEditor gridEditor)
        {
            // Редактор
            editor = gridEditor;

            // Результирующие команды
            commands = new List<string>();

            if (editor != null)
            {
                LoadRange();
            }
            else
            {
                Reset();
            }
        }

        ~CommandBuilder()
        {
            Reset();

            editor = null;
        }

        // Сбросить все данные в исходное состояние
        internal void Reset()
        {
            // After a reset, a TakeCommands call that is not preceded by LoadRange yields only the
            // accumulated key commands.
            editNode = null;
            infoNode = null;
            originalNode = null;
            backupNode = null;
            withNode = null;

            commands.Clear();
        }

        // Подготовить данные и сформировать команды
        public void LoadRange()
        {
            var model = Model;
            // Without a model, the method returns early and leaves the previous snapshot and
            // commands untouched.
            if(model == null)
            {
                return;
            }

            editNode = model.GetNode(model.CurrentRow, model.CurrentColumn);

            infoNode = model.CurrentNode;

            originalNode = model.RangeStart;

            // Pairs the anchor row with the current column rather than the anchor column, which
            // keeps the second endpoint in the same column.
            backupNode = model.GetNode(model.AnchorRow, model.CurrentColumn);

            withNode = model.RangeEnd;

            // Подготовить команды
            BuildCommands();
        }

        // Вернуть результирующие данные
        public List<string> GetCommands()
        {
            return commands;
        }

        // ---------- PRIVATE ---------

        private GridModel Model
        {
            get
            {
                // Returns null when there is no editor; LoadRange and BuildCommands treat that as
                // "nothing to build".
                if (editor != null)
                {
                    return editor.Info;
                }

                return null;
            }
        }

        // Сформировать команды
        private void BuildCommands()
        {
            // Clearing first makes every call replace the previous output instead of appending to
            // it.
            commands.Clear();

            var model = Model;
            if(model == null || editNode == null)
            {
                return;
            }

            // -------------------

            if(editor.CanEditCurrent())
            {
                // Text-editing case: when the group header has a TextLayout, the cursor is
                // expressed as line positions inside the header's text rather than as a node path.
                NodeGroup group = editNode.Group;
                TextLayout layout = group.Header.LayoutSource;
                if (layout != null)
                {
                    // Converts a grid row into a line offset below the header. For example, with
                    // the header at row 5 and the current row 9, IndexOfLine receives 9 - 5 - 2 =
                    // 2.
                    int currentPosition = layout.IndexOfLine(model.CurrentRow - group.Header.Row - 2);
                    int backupPosition = layout.IndexOfLine(model.AnchorRow - group.Header.Row - 2);

                    // Each command is a decoded prefix followed by an argument and a closing
                    // parenthesis; here the argument is the header's path, quoted.
                    commands.Add(UiHelper.Decode(new byte[] { 94, 44, 61, 32, 61, 69, 109, 124, 105, 117, 76, 104, 120, 111, 100, 53, 63 }, 29) + editor.GetNodePath(group.Header, false) + "\")");
                    commands.Add(UiHelper.Decode(new byte[] { 125, 14, 30, 3, 30, 125, 15, 16, 106, 95, 92, 82, 91, 108, 81, 73, 125, 91, 82, 82, 22 }, 62) + currentPosition.ToString() + ")");
                    commands.Add(UiHelper.Decode(new byte[] { 45, 94, 64, 61, 11, 2, 11, 13, 26 }, 110));

                    // The anchor position is emitted only when it differs from the current one, so
                    // a single cursor produces three commands and a multi-line span produces five.
                    if (currentPosition != backupPosition)
                    {
                        commands.Add(UiHelper.Decode(new byte[] { 100, 23, 7, 26, 7, 100, 22, 9, 115, 70, 69, 75, 66, 117, 72, 80, 100, 66, 75, 75, 15 }, 39) + backupPosition.ToString() + ")");
                        commands.Add(UiHelper.Decode(new byte[] { 172, 223, 193, 188, 138, 131, 138, 140, 155, 199, 222, 198 }, 239));
                    }

                    // Returning here keeps the generic node commands below out of the result; if
                    // the layout is null, control falls through to the next cases.
                    return;
                }
            }

            // -------------------

            if (editNode.IsFirstChildOfGroup)
            {
                // Case for the first child of a group: the selection is described by source
                // indices within the group instead of by a path.
                NodeGroup group = editNode.Group;
                int sourceIndex = editNode.SourceIndex;

                int targetIndex = sourceIndex;
                // The node at the anchor column on the current row supplies the target index; if
                // that cell has no node, the target stays equal to the source.
                XmlTreeNode sourceNode = model.GetNode(model.CurrentRow, model.AnchorColumn);
                if (sourceNode != null)
                {
                    targetIndex = sourceNode.SourceIndex;
                }

                commands.Add(UiHelper.Decode(new byte[] { 78, 61, 45, 48, 45, 85, 125, 108, 121, 101, 92, 120, 104, 127, 116, 37, 47 }, 13) + editor.GetNodePath(group.Header, false) + "\")");

                // The same index produces a name-based command using group.Names, while different
                // indices produce a range command such as (2, 4).
                if (sourceIndex == targetIndex)
                {
                    commands.Add(UiHelper.Decode(new byte[] { 130, 241, 239, 149, 160, 163, 173, 164, 130, 174, 173, 178, 146, 164, 173, 164, 162, 181, 233, 227 }, 193) + group.Names[sourceIndex] + "\")");
                }
                else
                {
                    commands.Add(UiHelper.Decode(new byte[] { 0, 115, 109, 23, 34, 33, 47, 38, 0, 44, 47, 48, 16, 38, 47, 38, 32, 55, 107 }, 67) + sourceIndex.ToString() + ", " + targetIndex.ToString() + ")");
                }

                return;
            }

            // -------------------
            // Остальные случаи

            string text = editor.GetNodePath(editNode, false);
            // An empty path produces a fixed three-command sequence that carries no path argument.
            if (text.Length > 0)
            {
                commands.Add(UiHelper.Decode(new byte[] { 197, 182, 166, 187, 166, 222, 246, 231, 242, 238, 215, 243, 227, 244, 255, 174, 164 }, 134) + text + "\")");

                // Multiline text nodes get a different follow-up command from single-line nodes.
                if (editNode.IsMultilineText)
                {
                    commands.Add(UiHelper.Decode(new byte[] { 91, 40, 54, 76, 121, 122, 116, 125, 75, 125, 116, 125, 123, 108 }, 24));
                }
                else
                {
                    commands.Add(UiHelper.Decode(new byte[] { 78, 61, 35, 94, 104, 97, 104, 110, 121 }, 13));
                }
            }
            else
            {
                commands.Add(UiHelper.Decode(new byte[] { 19, 96, 112, 109, 112, 8, 61, 60, 2, 63, 63, 36 }, 80));
                commands.Add(UiHelper.Decode(new byte[] { 10, 121, 105, 116, 105, 10, 121, 103, 25, 40, 59, 44, 39, 61, 103, 15, 32, 59, 58, 61, 10, 33, 32, 37, 45 }, 73));
                commands.Add(UiHelper.Decode(new byte[] { 227, 144, 142, 243, 197, 204, 197, 195, 212 }, 160));
            }

            // The range end wins whenever it exists; the anchor and range-start commands are
            // considered only when it is null.
            if (withNode != null)
            {
                // Skipped when the range end is the edited node itself or lies inside it, so the
                // path is not selected twice.
                if (!ReferenceEquals(editNode, withNode) && !withNode.IsDescendantOf(editNode, false))
                {
                    commands.Add(UiHelper.Decode(new byte[] { 195, 176, 160, 189, 160, 216, 240, 225, 244, 232, 209, 245, 229, 242, 249, 168, 162 }, 128) + editor.GetNodePath(withNode, false) + "\")");
                    if (withNode.IsMultilineText)
                    {
                        commands.Add(UiHelper.Decode(new byte[] { 221, 174, 176, 202, 255, 252, 242, 251, 205, 251, 242, 251, 253, 234, 182, 175, 183 }, 158));
                    }
                    else
                    {
                        commands.Add(UiHelper.Decode(new byte[] { 255, 140, 146, 239, 217, 208, 217, 223, 200, 148, 141, 149 }, 188));
                    }
                }
            }
            else if (backupNode != null)
            {
                // Same rule as for the range end: no command when the anchor node is editNode or
                // lies inside it.
                if (!ReferenceEquals(editNode, backupNode) && !backupNode.IsDescendantOf(editNode, false))
                {
                    commands.Add(UiHelper.Decode(new byte[] { 49, 66, 82, 79, 82, 42, 2, 19, 6, 26, 35, 7, 23, 0, 11, 90, 80 }, 114) + editor.GetNodePath(backupNode, false) + "\")");
                    if (backupNode.IsMultilineText)
                    {
                        commands.Add(UiHelper.Decode(new byte[] { 112, 3, 29, 103, 82, 81, 95, 86, 96, 86, 95, 86, 80, 71, 27, 2, 26 }, 51));
                    }
                    else
                    {
                        commands.Add(UiHelper.Decode(new byte[] { 99, 16, 14, 115, 69, 76, 69, 67, 84, 8, 17, 9 }, 32));
                    }
                }

                // The range start is emitted only when it differs from both editNode and
                // backupNode and is not inside editNode, which prevents duplicate selections.
                if (!ReferenceEquals(editNode, originalNode) && !ReferenceEquals(backupNode, originalNode) && !originalNode.IsDescendantOf(editNode, false))
                {
                    commands.Add(UiHelper.Decode(new byte[] { 153, 234, 250, 231, 250, 130, 170, 187, 174, 178, 139, 175, 191, 168, 163, 242, 248 }, 218) + editor.GetNodePath(originalNode, false) + "\")");
                    commands.Add(UiHelper.Decode(new byte[] { 118, 5, 27, 102, 80, 89, 80, 86, 65, 29, 4, 28 }, 53));
                }
            }
        }
    }

    // Команды нажатия клавиш
    internal class ShortcutCommands
    {
        /// <summary>
        /// Key-press commands accumulated between TakeCommands calls; they are always placed after
        /// the builder's commands.
        /// </summary>
        private List<string> keyCommands;

        internal CommandBuilder builder;

        public ShortcutCommands(XmlGridEditor gridEditor)
        {
            keyCommands = new List<string>();

            // The builder takes its first snapshot here, because its constructor calls LoadRange
            // when the editor is not null.
            builder = new CommandBuilder(gridEditor);
        }

        ~ShortcutCommands()
        {
            keyCommands.Clear();

            builder = null;
        }

        // Есть ли накопленные команды клавиш
        public bool HasCommands
        {
            get
            {
                // Counts only key commands; the builder's own list is not considered.
                return keyCommands.Count > 0;
            }
        }

        // Подготовить данные заново и очистить накопленные команды клавиш
        public void ClearAll()
        {
            // Takes a fresh snapshot before dropping the keys, so the next TakeCommands starts
            // from the current position.
            builder.LoadRange();

            keyCommands.Clear();
        }

        // Текст, состоящий из команд
        public List<string> TakeCommands()
        {
            // Результирующий список аккумулирует команды...
            var result = new List<string>();

            // ...сначала отсюда...
            result.AddRange(builder.GetCommands());

            // ...а потом отсюда
            result.AddRange(keyCommands);

            // После формирования накопленные команды не нужны...
            keyCommands.Clear();

            // ...результат уже передан выше
            builder.Reset();

            // Результирующий список
            return result;
        }

        // Добавить команду нажатия клавиши с понятным названием клавиши
        public void AddKeyCommand(Keys key, bool shift, bool control, bool alt)
        {
            // Stays empty for keys not listed below, and such keys add no command.
            string keyName = "";
            switch (key)
            {
                case Keys.Left: keyName = UiHelper.Decode(new byte[] { 44, 5, 6, 20 }, 96); break;
                case Keys.Right: keyName = UiHelper.Decode(new byte[] { 23, 44, 34, 45, 49 }, 69); break;
                case Keys.Up: keyName = UiHelper.Decode(new byte[] { 31, 58 }, 74); break;
                case Keys.Down: keyName = UiHelper.Decode(new byte[] { 130, 169, 177, 168 }, 198); break;

                case Keys.Prior: keyName = UiHelper.Decode(new byte[] { 195, 242, 244, 246, 198, 227 }, 147); break;
                case Keys.Next: keyName = UiHelper.Decode(new byte[] { 195, 242, 244, 246, 215, 252, 228, 253 }, 147); break;

                case Keys.Home: keyName = UiHelper.Decode(new byte[] { 196, 227, 225, 233 }, 140); break;
                case Keys.End: keyName = UiHelper.Decode(new byte[] { 49, 26, 16 }, 116); break;

                // Tab and A use their plain names directly, while the other keys get decoded
                // names.
                case Keys.Tab: keyName = "Tab"; break;
                case Keys.A: keyName = "A"; break;

                case Keys.Escape: keyName = UiHelper.Decode(new byte[] { 174, 152, 136, 138, 155, 142 }, 235); break;
                case Keys.Return: keyName = UiHelper.Decode(new byte[] { 75, 96, 122, 107, 124 }, 14); break;
            }

            // Нажатие на клавишу, у которой есть команда
            if (!string.IsNullOrEmpty(keyName))
            {
                // Flags follow in the order shift, control, alt as 1 or 0; for example, Tab with
                // only Shift held ends in "Tab", 1, 0, 0).
                keyCommands.Add(UiHelper.Decode(new byte[] { 45, 27, 16, 26, 53, 27, 7, 86, 92 }, 126) + keyName + "\", " + (shift ? "1" : "0") + ", " + (control ? "1" : "0") + ", " + (alt ? "1" : "0") + ")");
            }
        }
    }

    // Работа с конфигурацией
    public class XmlSettingsReader
    {
        public XmlNode GetOrCreateNode(XmlNode parent, string name)
        {
            // Convenience overload that appends a missing node as the last child.
            return GetOrCreateNode(parent, name, true);
        }

        public XmlNode GetOrCreateNode(XmlNode parent, string name, bool append)
        {
            // The name is evaluated as an XPath relative to parent, and an existing match is
            // returned unchanged.
            var node = parent.SelectSingleNode(name);
            if(node == null)
            {
                // The new element is created through the parent's owner document so that it can be
                // attached to this tree.
                var document = UiHelper.GetOwnerDocument(parent);
                node = document.CreateElement(name);
                if (append)
                {
                    parent.AppendChild(node);
                }
                else
                {
                    // With append false, a created node becomes the first child; when the parent
                    // has no children, InsertBefore with a null reference appends it.
                    parent.InsertBefore(node, parent.FirstChild);
                }
            }

            return node;
        }

        // Найти схему по имени
        public XmlNode FindSchema(XmlDocument document, string schemaName)
        {
            // Looks only at Schema elements directly under the root element named by
            // TableConstants.SecondDecodedText.
            var schemas = document.SelectNodes("/" + TableConstants.SecondDecodedText + "/Schema");
            if (schemas != null)
            {
                foreach (XmlNode schema in schemas)
                {
                    var nameAttribute = schema.Attributes != null ? schema.Attributes["Name"] : null;
                    // The first Schema whose Name attribute matches exactly (case-sensitive) is
                    // returned; elements without attributes are skipped.
                    if (nameAttribute != null && nameAttribute.Value == schemaName)
                    {
                        return schema;
                    }
                }
            }

            return null;
        }

        // Удалить схему
        public void RemoveSchema(XmlDocument document, string schemaName)
        {
            // Only the first matching schema is removed, and a missing schema is silently ignored.
            var schema = FindSchema(document, schemaName);
            if (schema != null)
            {
                schema.ParentNode.RemoveChild(schema);
            }
        }

        // Цвет
        public Color GetColorValue(XmlNode parent, string name, Color defaultValue)
        {
            var node = parent.SelectSingleNode(name);
            if(node != null)
            {
                int value = 0;
                // The color is stored as a single signed ARGB integer; for example, -1 gives
                // 0xFFFFFFFF, opaque white.
                bool parsed = Int32.TryParse(node.InnerText, out value);
                if(parsed)
                {
                    // Text that is not a valid Int32, such as a hex string or a value out of
                    // range, falls through to the default instead.
                    return Color.FromArgb(value);
                }
            }

            return defaultValue;
        }

        // Шрифт
        public Font GetFontValue(XmlNode parent, string name, Font defaultValue)
        {
            // Font не содержит метода TryParse, поэтому используем конвертер типа
            var converter = TypeDescriptor.GetConverter(typeof(Font));

            var node = parent.SelectSingleNode(name);
            // IsValid filters out text the converter rejects up front, so most bad values return
            // the default without an exception.
            if (node != null && converter.IsValid(node.InnerText))
            {
                Font font;

                // Parsing is tried with the invariant culture first and then with the current
                // culture; if the second attempt also throws, the exception reaches the caller.
                try
                {
                    // 1-й способ - через инвариантную культуру
                    font = (Font)converter.ConvertFromString(null, System.Globalization.CultureInfo.InvariantCulture, node.InnerText);
                }
                catch
                {
                    // 2-й способ - через текущую культуру
                    font = (Font)converter.ConvertFromString(null, System.Globalization.CultureInfo.CurrentCulture, node.InnerText);
                }

                return font;
            }

            return defaultValue;
        }

        // Получить bool
        public bool GetBoolValue(XmlNode parent, string name, bool defaultValue)
        {
            var node = parent.SelectSingleNode(name);
            if(node != null)
            {
                int value = 0;
                bool parsed = Int32.TryParse(node.InnerText, out value);
                if(parsed)
                {
                    // Any nonzero integer gives true and 0 gives false; text such as "true" does
                    // not parse as Int32 and returns the default.
                    return Convert.ToBoolean(value);
                }
            }

            return defaultValue;
        }

        // Получить string
        public string GetStringValue(XmlNode parent, string name, string defaultValue)
        {
            var node = parent.SelectSingleNode(name);

            string result;
            // Only a missing node yields the default; a node that exists but is empty returns an
            // empty string.
            if (node != null)
            {
                result = node.InnerText;
            }
            else
            {
                result = defaultValue;
            }

            return result;
        }

        // Получить int
        public int GetIntValue(XmlNode parent, string name, int defaultValue)
        {
            var node = parent.SelectSingleNode(name);
            if(node != null)
            {
                int value = 0;
                // Non-numeric text or a value outside the Int32 range leaves parsed false, so the
                // default is returned.
                bool parsed = Int32.TryParse(node.InnerText, out value);
                if(parsed)
                {
                    return value;
                }
            }

            return defaultValue;
        }
    }
}
