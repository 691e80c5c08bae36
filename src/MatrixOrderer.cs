using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Security;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Xml;
namespace XmlEditor
{
#region Graph of acyclic global element declarations
  public class MatrixOrderer
  {
    private int capacity;
    public int[] values;
    public List<int> depths;
    public List<int> cursors;
    public Dictionary<NodeGroup, int> IndexByKey;
    public List<bool> active;
    private NodeGroup lastKey;
    private int lastIndex = -1;
    
    public MatrixOrderer()
    {
      IndexByKey = new Dictionary<NodeGroup, int>();
      active = new List<bool>();
      depths = new List<int>();
      cursors = new List<int>();
      capacity = 16;
      values = new int[capacity];
    }
    
    ~MatrixOrderer( )
    {
      Reset();
      values = null;
      IndexByKey = null;
      active = null;
      depths = null;
      cursors = null;
    }
    
    public void Reset()
    {
      IndexByKey.Clear();
      active.Clear();
      depths.Clear();
      cursors.Clear();
      lastKey = null;
      lastIndex = -1;
    }
    
    public int Capacity {get {return capacity;}}
    
    public void ClearValues()
    {
      Array.Clear(values, 0, capacity);
    }
    
    /// <summary>
    /// Grows by one doubling, for example from 16 to 32. Cells past the old end are zeroed so that
    /// SumPrefix sees 0 there.
    /// </summary>
    public void EnsureCapacity(int index) // test if enough space, if not, resize for twice as many
    {
      if (index >= capacity) {
        int oldCapacity = capacity;
        capacity = capacity + capacity;
        Array.Resize(ref values, capacity);
        Array.Clear(values, oldCapacity, capacity - oldCapacity);
      }
    }
    
    /// <summary>
    /// count must not exceed values.Length.
    /// </summary>
    public int SumPrefix(int count) // sum of the first count values
    {
      int n = 0;
      for (int i = 0; i < count; i++) // column
        n = n + values[i];
      return n;
    }

    /// <summary>
    /// IDs are dense, 0..Count-1, and index the parallel lists active, depths and cursors.
    /// Dictionary.Add throws on a key that is already present.
    /// </summary>
    public int AddKey(NodeGroup key) // add node v
    {
      int n = IndexByKey.Count;
      IndexByKey.Add(key, n);
      active.Add(true);
      // -1 for depth and cursor means the node has not been visited. A depth of -1 never equals a
      // part count, so Decompose takes the full revision path.
      depths.Add(-1);
      cursors.Add(-1); // no part yet
      return n; // node ID
    }
    
    public int GetIndex(NodeGroup key) // codification of long node name by integer
    {
      // Repeated lookups of the same key skip the dictionary. An unknown key throws
      // KeyNotFoundException.
      if (key != lastKey) {
        lastKey = key;
        lastIndex = IndexByKey[key];
      }
      return lastIndex;
    }
    
    /// <summary>
    /// Runs one revision per alive node that has more than one part, then rewrites that node's
    /// order through Reorder. Nodes with at most one part keep their order.
    /// </summary>
    public void Decompose() // compute arc-consistency in a general undirected graph
    {
      List<int> order = new List<int>();
      LinkedList<int>[] queues = { new LinkedList<int>(), new LinkedList<int>() };
      int[,] domain = new int[capacity, capacity];
      int[,] constraints = new int[capacity, capacity];
      int[] degrees = new int[capacity];
      foreach (KeyValuePair<NodeGroup, int> entry in IndexByKey) {
        NodeGroup group = entry.Key; // incidence source node
        int groupIndex = entry.Value; // incidence source node ID
        if (active[groupIndex]) { // alive node
          int partCount = group.ColumnCount; // number of part
          if (partCount > 1) {
            order.Clear();
            int depth = depths[groupIndex]; // reviser part of revisee node
            int lastTarget = -1; // last incidence target node ID
            // A depth equal to the part count takes the short path. Only the sub-domain at this
            // node's cursor is read, and its targets are reordered only when they are not already
            // 0, 1, 2, … in sequence.
            if (depth == partCount) { // if the node has been modified in its last arrival
              XmlTreeNode subDomain = group.Members[cursors[groupIndex]]; // sub-domain modified
              int childCount = subDomain.ChildCount; // number of connections of source node, also in part q(v)
              bool sequential = true;
              int expected = 0;
              for (int id = 0; id < childCount; id++) {
                int target = subDomain.ChildrenOrEmpty[id].SourceIndex; // ID of target node of incidence
                // Only consecutive repeats are dropped. A target that comes back after a different
                // one is added again.
                if (target != lastTarget) { // exclude duplicity
                  order.Add(target);
                  lastTarget = target;
                  // For example, targets 0,1,2 keep sequential true and skip Reorder, while 0,2,1
                  // force it.
                  sequential = sequential && (target == expected); // adjacents are ordered sequentially
                  expected++;
                }
              } // id
              if (!sequential) {
                group.Reorder(order); // crear y volver a encolar lista enlazada para recorrido rápido
              }
            } else { // if the node has not been modified in its last arrival
              // The matrices are shared scratch space sized capacity × capacity, so they must be
              // wiped before each node. Otherwise arcs from the previous node would leak into this
              // one.
              Array.Clear(degrees, 0, partCount);
              Array.Clear(constraints, 0, constraints.Length);
              Array.Clear(domain, 0, domain.Length);
              queues[0].Clear(); // next queue for crossing-out
              queues[1].Clear(); // ready queue for revision
              int subDomainCount = group.Count; // number of sub-domains in the part of revisee node
              for (int part = 0; part < subDomainCount; part++) { // create selfrelated relations in current component
                XmlTreeNode subDomain = group.Members[part]; // sub-domain selected
                int childCount = subDomain.ChildCount;
                if (childCount == 0) continue; // a sub-domain without children adds no relation
                // Element 0 is only the starting predecessor. Its exclusion flag is not checked,
                // and the first pair linked is (child 0, child 1).
                XmlTreeNode child = subDomain.ChildrenOrEmpty[0];
                int previousIndex = child.SourceIndex;
                bool previousIsAttribute = child.IsAttribute;
                for (int id = 1; id < childCount; id++) {
                  child = subDomain.ChildrenOrEmpty[id];
                  if (!child.IsWhitespace) {
                    int currentIndex = child.SourceIndex;
                    bool currentIsAttribute = child.IsAttribute;
                    // No arc is made when the predecessor is an attribute and the current child is
                    // not. Every other pairing links predecessor to current.
                    if (!previousIsAttribute || currentIsAttribute) {
                      // domain holds the arc as a row of the later child and feeds its degree.
                      // constraints holds the same arc seen from the earlier child and drives
                      // propagation.
                      domain[currentIndex, previousIndex] = 1; // create selfrelation
                      constraints[previousIndex, currentIndex] = 1;
                    }
                    previousIndex = currentIndex;
                    previousIsAttribute = currentIsAttribute;
                  }
                } // id
              } // part
              // Indices below the split index form the lower part and the rest the upper part.
              // Each part is revised separately.
              ComputeOrder(group.GetAttributeCount(), partCount, constraints, domain, degrees, queues, ref order); // cut-solve without branching
              group.Reorder(order);
            } // sequential revision
          } // part contains partCount sub-domains
        } // alive node
      } // entry
    } // Decompose

    // Sequential revision of a graph
    internal void ComputeOrder(int split, int size, int[,] constraints, int[,] domain, int[] degrees, LinkedList<int>[] queues, ref List<int> order)
    {
      // This is the allocated row width (capacity), not size. It is needed to find a row's start
      // in the flat layout.
      int rowLength = domain.GetLength(0);

      // search for a cut-node (the node with minimum degree) twice: inferior part and superior part
      int[] cutNodes = { -1, -1 };
      // size+1 can never be a real degree, so the first node of each part always replaces it.
      int[] minDegrees = { size+1, size+1 }; // minimum degree of cut-node, +1 = initial invalid degree
      int part = 0;
      bool upperReached = false;
      for (int i = 0; i < size; i++) {
        // Crossing split switches degree and queue bookkeeping to the upper part. This is done
        // once.
        if (!upperReached && i >= split) {
          part = 1;
          upperReached = true;
        }
        int n = 0; // degree of node i
        for (int j = 0; j < size; j++)
          n = n + domain[i,j];
        degrees[i] = n; // degree
        if (n < minDegrees[part]) {
          minDegrees[part] = n;
          cutNodes[part] = i;
        }
        // Nodes with no incoming arcs are ready at once and queued for their part.
        if (n == 0) queues[part].AddLast(i); // next queue
      }

      int i1 = 0; // next inferior revisee, only rows, not columns
      int i2 = split; // next superior revisee, only rows, not columns
      // revise 1 node, propagate changes, revise 1 new node, propagate changes while revisees are pending
      for (int pN = 0; pN <= 1; pN++) {
        // An empty part, as when split equals size, is skipped.
        if (i1 < i2) { // if some value remains alive
          // 1. extract first node for revision Q0 (= with minimum number of possible values)
          int dAR = minDegrees[pN]; // degree of cut-node
          int iAR = cutNodes[pN]; // cut-node
        
          LinkedList<int> q0 = queues[pN];
          do {
            // 2. revise sub-domain of node iAR
            if (dAR > 0) {
              // Array.Clear sees the 2-D array as one row-major run, so this wipes row iAR's first
              // size cells. For example, with rowLength 16 and iAR 3, cells 48..48+size-1 are
              // cleared.
              Array.Clear(domain, rowLength*iAR, size);
              degrees[iAR] = 0;
            } else { // dAR = 0, iAR = node with 0 values
              // sub-domain remains unchanged (degree = 0, no changes to propagate)
              q0.RemoveFirst(); // remove from first queue
            }
            // Each node is appended once, since its row is cleared or it leaves the queue before
            // the next pick.
            order.Add(iAR); // revise only once

            // propagate changes downstream
            for (int j = i1; j < i2; j++) {
              if (constraints[iAR,j] != 0) {
                // Zeroing both cells keeps the two matrices consistent, so an arc is never
                // subtracted twice from degrees[j].
                constraints[iAR,j] = 0; // symmetric zeroing in constraint *AND* domain
                domain[j,iAR] = 0;
                degrees[j]--;
                if (degrees[j] == 0) {
                  // A node freed by this removal goes to the front, so it is emitted before older
                  // ready nodes.
                  q0.AddFirst(j); // put at the front of the queue
                }
              } // non-zero cell
            } // j

            // 3: update next arc-problem and return to step 1
            if (q0.Count > 0) { // if not empty
              iAR = q0.First.Value; // first
              dAR = 0;
            } else {
              // search for next cut-node (node with minimum degree), twice if bipartite so part iAR = 0
              iAR = -1;
              dAR = size+1; // initial invalid degree
              for (int i = i1; i < i2; i++) {
                int n = degrees[i];
                // Degree 0 is excluded because such nodes are already emitted or queued. When none
                // remain, iAR stays -1 and the part ends.
                if (n > 0 && n < dAR) {
                  dAR = n;
                  iAR = i;
                }
              }
            }
          } while (iAR >= 0);
        } // if  i1 < i2
        // The second pass covers [split, size).
        i1 = i2;
        i2 = size;
      } // pN
    } // ComputeOrder
  } // MatrixOrderer
#endregion
  
#region Solution data structures for LSAT propagators
  public class StringLists
  {
    // nest information
    internal List<string> Names; // chain of nests from a global variable or type
    internal List<string> Notes; // chain of nest annotations
    public StringLists()
    {
      Names = new List<string>();
      Notes = new List<string>();
    }

    ~StringLists()
    {
      Names.Clear();
      Notes.Clear();
      Names = null;
      Notes = null;
    }
  } // StringLists
  
  /// <summary>
  /// Names, Descriptions, MinOccurs, MaxOccurs, IsChoice and Choices are parallel, and one Add
  /// appends one entry to each. Annotations is kept apart.
  /// </summary>
  public class ParticleInfo
  {
    internal List<string> Names; // list of element names indicating tree path of nodes
    internal List<string> Descriptions; // list of element annotations
    internal List<decimal> MinOccurs; // list of minimum occurrences
    internal List<decimal> MaxOccurs;
    internal List<bool> IsChoice;
    internal List<System.Xml.Schema.XmlSchemaChoice> Choices;
    internal List<string> Annotations; // list of documentation annotations attached to label

    public ParticleInfo()
    {
      Names = new List<string>();
      Descriptions = new List<string>();
      MinOccurs = new List<decimal>();
      MaxOccurs = new List<decimal>();
      IsChoice = new List<bool>();
      Choices = new List<XmlSchemaChoice>();
      Annotations = new List<string>();
    }

    public ParticleInfo(ParticleInfo T)
    {
      Names = new List<string>(T.Names);
      Descriptions = new List<string>(T.Descriptions);
      MinOccurs = new List<decimal>(T.MinOccurs);
      MaxOccurs = new List<decimal>(T.MaxOccurs);
      IsChoice = new List<bool>(T.IsChoice);
      Choices = new List<XmlSchemaChoice>(T.Choices);
      Annotations = new List<string>(T.Annotations);
    }
    
    ~ParticleInfo()
    {
      Reset();
      Names = null;
      Descriptions = null;
      Annotations = null;
      MinOccurs = null;
      MaxOccurs = null;
      IsChoice = null;
      Choices = null;
    } // ParticleInfo
    
    public void Reset()
    {
      Names.Clear();
      Descriptions.Clear();
      MinOccurs.Clear();
      MaxOccurs.Clear();
      IsChoice.Clear();
      Choices.Clear();
      Annotations.Clear();
    } // Reset
    

    public int NameCount {get {return Names.Count;}}
    public string LastName {
      get {
			  if (NameCount > 0)
			    return Names[NameCount-1];
			  // With no names, this returns an empty string instead of throwing.
			  return "";
		  }
	  }

    public void Add(string name, string description, decimal minOccurs, decimal maxOccurs) {
      Add(name, description, minOccurs, maxOccurs, false, null);
    } // Add

    public void Add(string name, string description, decimal minOccurs, decimal maxOccurs, bool isChoice, System.Xml.Schema.XmlSchemaChoice choice) {
      Names.Add(name);
      // A non-null choice replaces the given occurrence bounds with the choice's own and prepends
      // its annotation text.
      ApplyChoice(choice, ref description, ref minOccurs, ref maxOccurs);
      string occurrence = "";
      string choiceText = (choice != null) ? " (choice)" : "";
      // -1 for either bound means no occurrence note is written. decimal.MaxValue is how
      // System.Xml.Schema reports maxOccurs="unbounded".
      if (minOccurs != -1 && maxOccurs != -1) {
        if (minOccurs == 0) {
          if (maxOccurs == 1) {
            occurrence = "optional" + choiceText;
          } else if (maxOccurs == decimal.MaxValue) {
            occurrence = "optional" + choiceText + "; unbounded";
          } else {
            occurrence = "optional" + choiceText + "; maxOccurs = " + maxOccurs.ToString();
          }
        } else if (minOccurs == 1) {
          if (maxOccurs == 1) {
            occurrence = "required" + choiceText;
          } else if (maxOccurs == decimal.MaxValue) {
            occurrence = "required" + choiceText + "; unbounded";
          } else {
            occurrence = "required" + choiceText + "; maxOccurs = " + maxOccurs.ToString();
          }
        } else {
          // For example, minOccurs 2 with maxOccurs 5 gives "required 2 times; maxOccurs = 5".
          if (maxOccurs == decimal.MaxValue) {
            occurrence = "required " + minOccurs.ToString() + " times" + choiceText + "; unbounded";
          } else {
            occurrence = "required " + minOccurs.ToString() + " times" + choiceText + "; maxOccurs = " + maxOccurs.ToString();
          }
        }
      } // any occurrences
      if (occurrence.Length > 0) {
        if (!String.IsNullOrEmpty(description)) {
          description = description + " (" + occurrence + ")";
        } else {
          // Without a description, the note names the element, as in "'x' is optional".
          description = "'" + name + "' is " + occurrence;
        }
      } // non-default occurrences deserves annotation
      Descriptions.Add(description);
      MinOccurs.Add(minOccurs);
      MaxOccurs.Add(maxOccurs);
      IsChoice.Add(isChoice);
      Choices.Add(choice);
    } // Add

    private void ApplyChoice(System.Xml.Schema.XmlSchemaChoice choice, ref string description, ref decimal minOccurs, ref decimal maxOccurs)
    {
      if (choice != null) {
        string annotation = UiHelper.GetAnnotationText(choice.Annotation);
        if (!String.IsNullOrEmpty(annotation)) {
          if (String.IsNullOrEmpty(description)) {
            description = annotation;
          } else {
            description = description + System.Environment.NewLine + annotation;
          }
        }
        minOccurs = choice.MinOccurs;
        maxOccurs = choice.MaxOccurs;
      }
    }

    /// <summary>
    /// The choice is applied again while copying, so the copied bounds are the choice's whenever
    /// one is stored.
    /// </summary>
    public void Add(ParticleInfo source, int index) {
      Names.Add(source.Names[index]);
      IsChoice.Add(source.IsChoice[index]);
      string description = source.Descriptions[index];
      decimal minOccurs = source.MinOccurs[index];
      decimal maxOccurs = source.MaxOccurs[index];
      System.Xml.Schema.XmlSchemaChoice choice = source.Choices[index];
      ApplyChoice(choice, ref description, ref minOccurs, ref maxOccurs);
      MinOccurs.Add(minOccurs);
      MaxOccurs.Add(maxOccurs);
      Descriptions.Add(description);
      Choices.Add(choice);
    } // Add

    public string JoinedAnnotations {get {
      if (Annotations.Count == 0) {
        return "";
      } else {
        string joined = Annotations[0];
        for (int i = 1; i < Annotations.Count; i++) {
          joined = joined + System.Environment.NewLine + Annotations[i];
        }
        return joined;
      }
    }} // JoinedAnnotations
  } // ParticleInfo
#endregion
}
