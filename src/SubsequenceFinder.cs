/*
 * Finds a longest strictly increasing sequence among values fed in groups called steps. It
 * backtracks that sequence into two parallel arrays of step numbers and values, indexed from 1
 * with slot 0 left as a zero base. BeginStep and AddValue must run for every step before
 * BuildResult, which consumes the per-step data, so a finder serves one pass. BuildResult can fill
 * gaps between hits by running nested DiffViews over each gap, then slides runs of hits across
 * gaps where the owner's FindIndentMatch reports a match.
 */
using System;
using System.Collections.Generic;

using TextEditor;
namespace XmlEditor {
	public class SubsequenceFinder {
		
		/// <summary>
		/// The owner is used to build nested views over gaps and to call FindIndentMatch.
		/// </summary>
		private DiffView owner;
		
		private int capacity;
		private int stepCount;
		
		/// <summary>
		/// Entries 0 to maxLength stay sorted; tails[k] holds the last value of the current run of
		/// length k.
		/// </summary>
		private int[] tails;
		private int[] resultIndex;
		private int[] resultValue;
		/// <summary>
		/// stepStarts[s] is the index in values where step s began; steps count from 1.
		/// </summary>
		private int[] stepStarts;
		
		/// <summary>
		/// values and positions are parallel lists: each accepted value and the length slot it
		/// landed in.
		/// </summary>
		private List<int> values;
		private List<int> positions;
		
		private int maxLength;
		/// <summary>
		/// Within a step, later values must exceed this value; int.MaxValue closes the step after
		/// an extension.
		/// </summary>
		private int lastReplaced;

		public SubsequenceFinder(int size, DiffView view) {
			owner = view;
			stepCount = 0;
			maxLength = 0;
			lastReplaced = 0;
			
			// One slot is added because both step numbers and lengths count from 1.
			capacity = (size + 1);
			
			tails = new int[capacity];
			Array.Clear(tails, 0, capacity);
			
			stepStarts = new int[capacity];
			Array.Clear(stepStarts, 0, capacity);
			
			values = new List<int>();
			positions = new List<int>();
			
			resultIndex = null;
			resultValue = null;
		}

		~SubsequenceFinder() {
			tails = null;
			stepStarts = null;
			resultIndex = null;
			resultValue = null;
			values.Clear();
			positions.Clear();
			values = null;
			positions = null;
			owner = null;
		}

		// Length of the longest subsequence
		public int MaxLength {
			get {
				return maxLength;
			}
		}

		public int[] ResultIndex {
			get {
				return resultIndex;
			}
		}

		public int[] ResultValue {
			get {
				return resultValue;
			}
		}

		public int[] TailValues {
			get {
				return tails;
			}
		}

		// Swap number sets in preparation for next pass
		public void SwapResults() {
			int[] temp = resultIndex;
			resultIndex = resultValue;
			resultValue = temp;
		}

		// Updates the length of the longest subsequence from the result
		public void UpdateMaxLength() {
			if (resultIndex != null) {
				// Slot 0 is the base entry, so the length is one less than the array size.
				maxLength = (resultIndex.Length - 1);
			}
		}

		public void BeginStep() {
			stepCount++;
			lastReplaced = -1;
			stepStarts[stepCount] = values.Count;
		}

		public bool AddValue(int value) {
			int position;
			bool extended = false;
			if (value <= lastReplaced) {
				return false;
			}
			// Example: tails [0,3,7] with maxLength 2 and value 5 gives insertion point 2, so
			// position becomes 1, then 2. tails[2] becomes 5, lastReplaced becomes 7, and the call
			// returns false. A later 9 in the same step lands at 3 and extends.
			position = Array.BinarySearch(tails, 0, (maxLength + 1), value);
			if (position < 0) {
				position = (~position - 1);
			} else {
				position--;
			}
			if (position == maxLength) {
				maxLength++;
				extended = true;
			}
			position++;
			lastReplaced = extended ? int.MaxValue : tails[position];
			tails[position] = value;
			values.Add(value);
			positions.Add(position);
			return extended;
		}
		
		public void BuildResult(int depth, bool refine) {
			resultIndex = new int[(MaxLength + 1)];
			resultValue = new int[(MaxLength + 1)];
			int index;
			int value;
			int step;
			int stepStart;
			int stepEnd;
			bool searching;
			int[] positionArray = positions.ToArray();
			positions.Clear();
			if (MaxLength > 0) {
				// The first value placed at the top length seeds the backtrack. Its step is found
				// by binary search over stepStarts and is stored as step plus one.
				index = Array.IndexOf(positionArray, MaxLength);
				value = values[index];
				step = Array.BinarySearch(stepStarts, index);
				if (step < 0) {
					step = (~step - 1);
				} else {
					step = Array.LastIndexOf(stepStarts, index, (stepStarts.Length - 1), (stepStarts.Length - step));
				}
				resultIndex[MaxLength] = step + 1;
				resultValue[MaxLength] = value;
				stepEnd = stepStarts[step];
				int length;
				for (length = (MaxLength - 1); length >= 1; length--) {
					searching = true;
					do {
						step--;
						stepStart = stepStarts[step];
						// Positions rise within a step, so each earlier step's range is
						// binary-searched for the next shorter length, accepting only a smaller
						// value.
						index = Array.BinarySearch(positionArray, stepStart, (stepEnd - stepStart), length);
						if (index >= 0 && values[index] < value) {
							resultIndex[length] = step + 1;
							value = values[index];
							resultValue[length] = value;
							searching = false;
						}
						stepEnd = stepStart;
					} while (searching);
				}
				int prevIndex, prevValue;
				List<int> indexList, valueList;
				int nextIndex, nextValue, count, k;
				DiffView subView;
				SubsequenceFinder subFinder;
				int subLength;
				int[] subIndices, subValues;
				int j;
				if (refine) {
					prevIndex = resultIndex[1];
					prevValue = resultValue[1];
					indexList = new List<int>();
					valueList = new List<int>();
					indexList.Add(resultIndex[0]);
					valueList.Add(resultValue[0]);
					indexList.Add(prevIndex);
					valueList.Add(prevValue);
					for (count = MaxLength, k = 2; k <= count; k++) {
						nextIndex = resultIndex[k];
						nextValue = resultValue[k];
						// A gap exists only where both the step and the value jump. The nested
						// view spans the gap, and its hits are shifted back by prevIndex and
						// prevValue.
						if (((prevIndex + 1) != nextIndex) && ((prevValue + 1) != nextValue)) {
							subView = new DiffView(owner, depth, prevIndex, (nextIndex - 2), prevValue, (nextValue - 2));
							subView.RecomputeAlignment(-1, false, false);
							subFinder = subView.CurrentAlignment;
							subLength = subFinder.MaxLength;
							if (subLength > 0) {
								subIndices = subView.LeftMatchedLines;
								subValues = subView.RightMatchedLines;
								for (j = 1; j <= subLength; j++) {
									indexList.Add(subIndices[j] + prevIndex);
									valueList.Add(subValues[j] + prevValue);
								}
							}
						}
						prevIndex = nextIndex;
						prevValue = nextValue;
						indexList.Add(prevIndex);
						valueList.Add(prevValue);
					}
					// The refined list replaces the result only when it is longer.
					if (indexList.Count > resultIndex.Length) {
						resultIndex = indexList.ToArray();
						resultValue = valueList.ToArray();
						UpdateMaxLength();
					}
					indexList.Clear();
					valueList.Clear();
				}
				bool mirrored = owner.IsSwapped(depth) || (depth == 1);
				int start = 1;
				// Each pass restarts just before the run that AdjustGaps changed and ends once it
				// reports no change (-1). The second loop repeats this with the roles of the
				// arrays exchanged.
				do {
					start = AdjustGaps(depth, resultIndex, resultValue, start, mirrored ? owner.RightEditor : owner.LeftEditor);
					while (start > 1) {
						if ((resultIndex[start - 1] + 1) == resultIndex[start]) {
							start--;
						} else {
							start--;
							break;
						}
					}
				} while (start >= 0);
				start = 1;
				do {
					start = AdjustGaps(depth, resultValue, resultIndex, start, mirrored ? owner.LeftEditor : owner.RightEditor);
					while (start > 1) {
						if ((resultValue[start - 1] + 1) == resultValue[start]) {
							start--;
						} else {
							start--;
							break;
						}
					}
				} while (start >= 0);
			}
			values.Clear();
			// The step data is gone after this, so the finder cannot take more steps.
			stepStarts = null;
		}

		private int AdjustGaps(int depth, int[] primary, int[] secondary, int startIndex, EditorBox editor) {
			int count = primary.Length;
			int current;
			int previous = primary[startIndex];
			int firstChanged = -1;
			for (int k = (startIndex + 1); k < count; k++) {
				current = primary[k];
				// This applies where the primary side jumps while the secondary stays consecutive.
				// The run of consecutive primary entries ending at k-1 is measured, and aligned is
				// false if the secondary also breaks where that run starts.
				if (((previous + 1) != current) && ((secondary[k - 1] + 1) == secondary[k])) {
					bool aligned = true;
					int runLength = 1;
					int back;
					for (back = (k - 1); back >= 1; back--) {
						if ((primary[back - 1] + 1) == primary[back]) {
							runLength++;
						} else {
							if ((secondary[back - 1] + 1) != secondary[back]) {
								aligned = false;
							}
							break;
						}
					}
					int matchIndex = owner.FindIndentMatch(depth, editor, (current - 2), (previous - 1), runLength, aligned);
					if (matchIndex >= 0) {
						if (firstChanged < 0) {
							firstChanged = (k - 1);
						}
						int target = k - 1;
						// The run moves up to sit against current. Example: previous 5, current 9,
						// matchIndex 6 gives one shift, so primary[k-1] becomes 8.
						for (int offset = 1; offset <= (current - matchIndex - 2); offset++) {
							primary[target] = current - offset;
							target--;
						}
					}
				}
				previous = current;
			}
			return firstChanged;
		}
		
	}
}
