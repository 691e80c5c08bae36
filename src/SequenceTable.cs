using System.Collections.Generic;

namespace XmlEditor {
	/// <summary>
	/// Parallel lists indexed by entry: key pair, link, offset and weight share one index; Starts
	/// holds 1..Length.
	/// </summary>
	public class SequenceTable {
		public int Origin;
		public int Depth;
		public string Label;

		public List<int> Starts;
		public List<ulong> LeftKeys;
		public List<ulong> RightKeys;
		public List<short> Weights;
		public List<int> Links;
		public List<int> Offsets;

		public SequenceTable() {
			Origin = 0;
			Depth = 0;
			Label = "";
			Starts = new List<int>();
			LeftKeys = new List<ulong>();
			RightKeys = new List<ulong>();
			Weights = new List<short>();
			Links = new List<int>();
			Offsets = new List<int>();
		}

		public SequenceTable(SequenceTable source) {
			Origin = source.Origin;
			Depth = source.Depth;
			Label = source.Label;
			Starts = new List<int>(source.Starts);
			LeftKeys = new List<ulong>(source.LeftKeys);
			RightKeys = new List<ulong>(source.RightKeys);
			Weights = new List<short>(source.Weights);
			Links = new List<int>(source.Links);
			Offsets = new List<int>(source.Offsets);
		}

		~SequenceTable() {
			ClearAll();
			Starts = null;
			LeftKeys = null;
			RightKeys = null;
			Weights = null;
			Links = null;
			Offsets = null;
		}


		public void ClearAll() {
			Starts.Clear();
			LeftKeys.Clear();
			RightKeys.Clear();
			Weights.Clear();
			Links.Clear();
			Offsets.Clear();
		}

		// Copies the range from first to last of the source
		public SequenceTable(SequenceTable source, int first, int last) : this() {
			// first and last are inclusive, so 2..4 copies three entries; Starts is always taken
			// from the front since it holds 1..count.
			int count = ((last - first) + 1);
			Starts.AddRange(source.Starts.GetRange(0, count));
			LeftKeys.AddRange(source.LeftKeys.GetRange(first, count));
			RightKeys.AddRange(source.RightKeys.GetRange(first, count));
			Links.AddRange(source.Links.GetRange(first, count));
			// Weights and Offsets may be empty, so they are copied only when present.
			if (source.Weights.Count > 0) {
				Weights.AddRange(source.Weights.GetRange(first, count));
			}
			if (source.Offsets.Count > 0) {
				Offsets.AddRange(source.Offsets.GetRange(first, count));
			}
			Depth = source.Depth;
			Label = source.Label;
		}

		// Returns # of entries
		public int Length {
			get {
				return LeftKeys.Count;
			}
		}


		// Returns the total # of char
		public int EndOffset {
			get {
				if (Length > 0) {
					// End is the last entry's offset plus its weight; offset 40 with weight 6
					// gives 46.
					return Offsets[Length - 1] + Weights[Length - 1];
				}
				return 0;
			}
		}

		// Add the pair of key values
		public void Append(ulong leftKey, ulong rightKey) {
			LeftKeys.Add(leftKey);
			RightKeys.Add(rightKey);
			Starts.Add(LeftKeys.Count);
			Links.Add(-1);
			Offsets.Add(0);
			Weights.Add(0);
		}

		// Replace the pair of key values, or add it past the end
		public void SetAt(ulong leftKey, ulong rightKey, int index) {
			if (index < LeftKeys.Count) {
				LeftKeys[index] = leftKey;
				RightKeys[index] = rightKey;
				// Replacing keys resets the link to -1 but leaves offset and weight unchanged.
				Links[index] = -1;
			} else {
				Append(leftKey, rightKey);
			}
		}

		// Add the pair of key values
		public void Append(ulong leftKey, ulong rightKey, short weight, int offset) {
			LeftKeys.Add(leftKey);
			RightKeys.Add(rightKey);
			Starts.Add(LeftKeys.Count);
			Weights.Add(weight);
			Offsets.Add(offset);
			Links.Add(-1);
		}

		// Remove n pairs of key values from the start index
		public void RemoveSpan(int startIndex, int count) {
			if (count > 0) {
				LeftKeys.RemoveRange(startIndex, count);
				RightKeys.RemoveRange(startIndex, count);
				Links.RemoveRange(startIndex, count);
				if (Weights.Count > 0) {
					Weights.RemoveRange(startIndex, count);
				}
				if (Offsets.Count > 0) {
					Offsets.RemoveRange(startIndex, count);
				}
				// Starts is trimmed from the end, keeping it the sequence 1..Length.
				Starts.RemoveRange(Starts.Count - count, count);
			}
		}

		// Insert pair of lists of key values
		public void InsertSpan(List<ulong> leftKeys, List<ulong> rightKeys, int index) {
			LeftKeys.InsertRange(index, leftKeys);
			RightKeys.InsertRange(index, rightKeys);
			int count = LeftKeys.Count;
			// New entries get Starts appended at the end; Links, Offsets and Weights are inserted
			// at the insert index so those lists stay aligned with the keys.
			int next = (Starts.Count + 1);
			for (int n = next; n <= count; n++) {
				int at = index + (n - next);
				Starts.Add(n);
				Links.Insert(at, -1);
				Offsets.Insert(at < Offsets.Count ? at : Offsets.Count, 0);
				Weights.Insert(at < Weights.Count ? at : Weights.Count, 0);
			}
		}
	}
}
