using System.Collections.Generic;

namespace XmlEditor
{
    /// <summary>
    /// Run state of a script, shared by the files it includes: the run flags, the folders, the
    /// two search frames and the script's variables. Each key of the language has an address here:
    /// the five register lists (B, I, D, S and C keys 0 to 9 are their elements), the thirty lists
    /// LI0 to LC9, then F, T and SX.
    /// </summary>
    public class ScriptContext
    {
        private const int RegisterCount = 10;
        private const int FirstList = 5;
        private const int FrameAddress = FirstList + 3 * RegisterCount;
        private const int GlobalFrameAddress = FrameAddress + 1;
        private const int SelectionAddress = FrameAddress + 2;

        private List<object> storage;

        public ScriptContext()
        {
            Title = "";
            BaseDirectory = "";
            WorkingFolder = "";
            BasePath = "";
            FindSettings = new ControlFrame();
            GlobalFrame = new ControlFrame();
            storage = new List<object>();
            storage.Add(new List<long>(new long[RegisterCount]));
            storage.Add(new List<long>(new long[RegisterCount]));
            storage.Add(new List<double>(new double[RegisterCount]));
            List<string> texts = new List<string>();
            for (int index = 0; index < RegisterCount; index++)
            {
                texts.Add("");
            }
            storage.Add(texts);
            storage.Add(new List<XmlTreeNode>(new XmlTreeNode[RegisterCount]));
            for (int index = 0; index < RegisterCount; index++)
            {
                storage.Add(new List<long>());
            }
            for (int index = 0; index < RegisterCount; index++)
            {
                storage.Add(new List<string>());
            }
            for (int index = 0; index < RegisterCount; index++)
            {
                storage.Add(new List<XmlTreeNode>());
            }
            storage.Add(FindSettings);
            storage.Add(GlobalFrame);
            storage.Add(null);
        }

        /// <summary>
        /// The window the script runs in; the SX key reads the selection of its active document.
        /// </summary>
        internal MainForm Form { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// The folder of the script file; included scripts are looked for there.
        /// </summary>
        public string BaseDirectory { get; set; }

        /// <summary>
        /// The folder relative file names of the file built-ins are taken against.
        /// </summary>
        public string WorkingFolder { get; set; }

        /// <summary>
        /// The folder relative program names are taken against.
        /// </summary>
        public string BasePath { get; set; }

        public bool Aborted { get; set; }

        public bool Exited { get; set; }

        public bool Returning { get; set; }

        public bool Stopped { get; set; }

        public bool Suspended { get; set; }

        public bool CloseRequested { get; set; }

        public bool Silent { get; set; }

        public bool PromptCancelled { get; set; }

        /// <summary>
        /// Whether a tool window opened by the script is shown with its owner.
        /// </summary>
        public bool ShowModal { get; set; }

        /// <summary>
        /// What the run gives back: a failed parse result ends the run with that error.
        /// </summary>
        public NodeBuilder Result { get; set; }

        /// <summary>
        /// The script's own search settings, the F key.
        /// </summary>
        public ControlFrame FindSettings { get; private set; }

        /// <summary>
        /// The settings shared by every search, the T key.
        /// </summary>
        public ControlFrame GlobalFrame { get; private set; }

        /// <summary>
        /// The integer registers I0 to I9.
        /// </summary>
        public List<long> Registers
        {
            get { return storage[GetAddress(Defaults.Integer, 0)] as List<long>; }
        }

        /// <summary>
        /// Starts a top-level run: the working folder and the program folder start at the
        /// script's folder again.
        /// </summary>
        public void BeginRun()
        {
            WorkingFolder = BaseDirectory;
            BasePath = BaseDirectory;
            PromptCancelled = false;
        }

        /// <summary>
        /// The run's arguments go to the text registers S0 to S9 in order; without arguments the
        /// registers keep their values.
        /// </summary>
        public void SetArguments(string[] arguments)
        {
            if (arguments == null)
            {
                return;
            }
            List<string> texts = storage[GetAddress(Defaults.String, 0)] as List<string>;
            for (int index = 0; index < RegisterCount && index < arguments.Length; index++)
            {
                texts[index] = arguments[index] ?? "";
            }
        }

        /// <summary>
        /// The address of a key: a register key shares the address of its kind's register list,
        /// a list key has its own. -1 for a kind that is no key.
        /// </summary>
        public int GetAddress(Defaults kind, int keyIndex)
        {
            switch (kind)
            {
                case Defaults.Boolean:
                    return 0;
                case Defaults.Integer:
                    return 1;
                case Defaults.Double:
                    return 2;
                case Defaults.String:
                    return 3;
                case Defaults.Node:
                    return 4;
                case Defaults.IntegerList:
                    return FirstList + keyIndex;
                case Defaults.StringList:
                    return FirstList + RegisterCount + keyIndex;
                case Defaults.NodeList:
                    return FirstList + 2 * RegisterCount + keyIndex;
                case Defaults.FKey:
                    return FrameAddress;
                case Defaults.TKey:
                    return GlobalFrameAddress;
                case Defaults.SxKey:
                    return SelectionAddress;
            }
            return -1;
        }

        public bool HasAddress(int address)
        {
            return address >= 0 && address < storage.Count;
        }

        /// <summary>
        /// What is kept at an address; SX gives the nodes selected in the active document now.
        /// </summary>
        public object GetStorage(int address)
        {
            if (address == SelectionAddress)
            {
                XmlGridEditor editor = (Form != null) ? Form.GetActiveTab() : null;
                return (editor != null) ? editor.GetSelectedNodes() : new List<XmlTreeNode>();
            }
            return storage[address];
        }
    }
}
