/*
 * Joins a sequence of XML fragment files into one output document by dropping the wrapper elements
 * that adjacent fragments share. integrate reads the head and tail of each fragment.
 * ScanTrailingTags lists the closing tags at each tail, outermost first, and ParseFragmentTags
 * lists the opening tags at each head that match the previous tail's names, while LoadFragment
 * gathers element names from the whole file. A comparison pass then sets declaredCount on head and
 * tail records to the number of levels to drop at each join. WriteFragmentRange finally copies
 * each fragment's range between the kept tags into the output, adding gathered entity declarations
 * to the first fragment's DOCTYPE.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace XmlEditor
{
	/// <summary>
	/// Потомок интегратора.
	/// Использует ручной конечный автомат для "сшивания" файлов.
	/// </summary>
	public class XmlFragmentMerger: FileCheckerBase
	{
		public XmlFragmentMerger()
		{
			Initialize();
		}

		/// <summary>
		/// Adds the not-well-formed message only when lastError does not already contain that text,
		/// so repeated hits while lastError still holds it add nothing more.
		/// </summary>
		private void checkErrorNotWellFormed()
		{
			string errorstr="Document is not well-formed";
			if (!lastError.Contains(errorstr))
				AddMessage(errorstr, false, false);
		}

		/// <summary>
		/// Runs three passes in order: scan each fragment xarg yields, compare adjacent pairs, then
		/// write OutFile. tagslists (head opening tags), begTagsList (tail closing tags) and
		/// begTagsListFL (whole-file names) get one entry per readable fragment at the same index,
		/// and the later passes rely on that alignment. Progress runs 0–63 while scanning, 63–65
		/// while comparing and 65–100 while writing. A cancel request stops with Finished set and
		/// may leave OutFile partly written.
		/// </summary>
		public void integrate(PathJoinState xarg, string OutFile, Encoding OutEncoding)
		{
			XmlDocument entitiesDocument;
			List<string> AllEntities;
			List<string> docentities = new List<string>();
			string t0, t1, join_position;
			DtdEntityParser lfla, first, tgs, tempfsld, fsld, last;
			long offset, aoffset, boffset, eoffset;
			int count, Fragcount, cnt, fragonlyRSqBr, ofn;
			bool startCommentBreaker = false;
			bool summaryCommentBreaker = false;
			string fragmentname, startComment, join_position2;
			Encoding encoding2 = OutEncoding;
			// Wrapper tags and DOCTYPE text are looked for only in the first and last 10000 bytes
			// of each fragment; LoadFragment reads the whole file separately.
			int max_fragment_length = 10000;
			ResetState();
			List<DtdEntityParser> tagslists = new List<DtdEntityParser>();
			List<DtdEntityParser> begTagsList = new List<DtdEntityParser>();
			List<DtdEntityParser> begTagsListFL = new List<DtdEntityParser>();
			tgs = new DtdEntityParser(0);
			tempfsld = new DtdEntityParser(0);
			fsld = new DtdEntityParser(0);
			join_position = "";
			last = null;
			xarg.Reset();
			count = 0;
			// TotalCount only scales progress here; Fragcount is reset after the scan to the
			// number of fragments actually read.
			Fragcount = xarg.TotalCount;

			while ((fragmentname = xarg.NextPath()).Length > 0)
			{
				if (CancelRequested)
				{
					AddMessage("Info: Cancelled by user", false, true);
					Finished = true; return;
				}
				Progress = (int)(63d * count / Fragcount);
				// A null encoding is reported as a missing or inaccessible fragment and skipped
				// before count grows, so none of the three lists gets an entry for it.
				encoding2 = UiHelper.DetectEncoding(fragmentname, out fragonlyRSqBr, out ofn);
				if (encoding2 == null)
				{
					AddMessage("Fragment not exists or is not accessible: " + fragmentname, false, false);

					continue;
				}
				count++;
				TryReadFileEnds(fragmentname, max_fragment_length, encoding2, out startComment, out join_position2);
				tgs = ScanTrailingTags(join_position2, encoding2, fragonlyRSqBr, ofn);
				// When the previous tail's SplitDepth comment gave -1, this fragment's head is not
				// parsed: lfla gets one entry at the offsets DetectEncoding returned, and the tail
				// record is reset to declaredCount 0 with its first offsets at zero.
				if (startCommentBreaker)
				{
					lfla = new DtdEntityParser(encoding2, fragonlyRSqBr, ofn, -1);
					lfla.EntityOffsets.Add((long)fragonlyRSqBr);
					lfla.EntityLines.Add(ofn);
					lfla.DocumentPrefix = fragmentname;
					tagslists.Add(lfla);

					tgs.declaredCount = 0;
					tgs.EntityOffsets[0] = 0;
					tgs.EntityLines[0] = 0;
					begTagsList.Add(tgs);

					fsld = new DtdEntityParser(encoding2, fragonlyRSqBr, ofn, 0);
					fsld.EntityNames.Add(tgs.EntityNames[0]);

					// The comparison pass reads EntityValues[i] of this record as an opening tag,
					// so a bare "<name>" is stored for the single root entry.
					fsld.EntityValues.Add("<" + tgs.EntityNames[0] + ">");
					fsld.EntitySystemIds.Add("<" + tgs.EntityNames[0] + ">");
					fsld.DocumentPrefix = fragmentname;
					begTagsListFL.Add(fsld);
					startCommentBreaker = false;
				}
				else
				{
					begTagsList.Add(tgs);
					if (tgs.declaredCount == -1)
						startCommentBreaker = true;
					// The first fragment has no previous tail, so tempfsld is built from its own
					// outermost closing-tag name and the head is matched against that root only.
					if (count == 1)
					{
						tempfsld = new DtdEntityParser(encoding2, fragonlyRSqBr, ofn, Math.Min(tgs.declaredCount, 1));
						tempfsld.EntityNames.Add(tgs.EntityNames[0]);
						tempfsld.EntityValues.Add(tgs.EntityValues[0]);
					}
					lfla = ParseFragmentTags(startComment, encoding2, fragonlyRSqBr, ofn, tempfsld);
					lfla.DocumentPrefix = fragmentname;
					tagslists.Add(lfla);
					// tempfsld carries this tail into the next iteration, where the next head's
					// opening tags are matched against these closing names by depth.
					tempfsld = tgs;
					// LoadFragment's depth is the SplitDepth value when positive, otherwise
					// tgs.NameCount; 5000000 is the reader's chunk length.
					if (tgs.declaredCount <= 0)
						fsld = LoadFragment(fragmentname, 5000000, tgs.NameCount);
					else
						fsld = LoadFragment(fragmentname, 5000000, tgs.declaredCount);

					fsld.DocumentPrefix = fragmentname;
					begTagsListFL.Add(fsld);
					// Remembers the first later fragment whose head had DOCTYPE text, used when
					// the first fragment has none.
					if (count > 1 && last == null && lfla.SourceText.Length > 0)
						last = lfla;
				}
			}
			Fragcount = count;

			// At least one readable fragment is required: tagslists[0] is read outside the try
			// block.
			first = tagslists[0];

			// t0 and t1 hold the first fragment's root name and a rebuilt opening tag, the
			// fallback the comparison pass checks a differing root against.
			t0 = first.EntityNames[0];
			t1 = "<" + t0 + " " + first.EntityValues[0] + ">";
			// The DOCTYPE text that heads the output comes from the first fragment when it has
			// one. Otherwise it comes from last, and summaryCommentBreaker makes the writer add it
			// after the first fragment's XML declaration.
			if (first.SourceText.Length > 0 || last == null)
			{
				join_position = first.SourceText;
				entitiesDocument = first.LoadDocument();
			}
			else
			{
				join_position = last.SourceText;
				entitiesDocument = last.LoadDocument();
				summaryCommentBreaker = true;
			}
			// AllEntities starts with the entity names of the chosen DOCTYPE and is passed by ref
			// while declarations from other fragments are gathered.
			AllEntities = GetEntityNames(entitiesDocument);
			bool SecondChance = false;
			int pos = 1;
			DtdEntityParser ctags; //current
			DtdEntityParser TagsLst; //previous
			DtdEntityParser CurrFL;//current templist
			// Each step compares the join between fragment pos-1 (its tail and whole-file names)
			// and fragment pos (its head).
			for (; pos < Fragcount; pos++)
			{
				if (CancelRequested)
				{
					AddMessage("Info: Cancelled by user", false, true);
					Finished = true; return;
				}
				Progress = 63 + (int)(2d * pos / Fragcount);
				CurrFL = begTagsListFL[pos - 1];
				TagsLst = begTagsList[pos - 1];
				ctags = tagslists[pos];
				// Entity declarations are gathered only from fragments whose DOCTYPE text differs
				// from join_position; the result lands in docentities for the first fragment's
				// DOCTYPE.
				if (ctags.SourceText != join_position)
				{
					ctags.CollectExternalEntities(ref AllEntities, ref docentities);
				}
				// minc caps how many levels the join can share. For example, if both previous
				// records allow 3 levels but the current head matched 2 opening tags, minc is 2
				// before any mismatch lowers it.
				int minc = Math.Min(Math.Min(TagsLst.EntryCount, CurrFL.EntryCount), ctags.declaredCount);
				TagsLst.declaredCount = minc;
				ctags.declaredCount = minc;
				// With minc 0 no tags are dropped at this join, so the output holds a second
				// top-level element.
				if (minc == 0)
				{
					AddMessage("Multiple root is created. Request from the fragment '" + CurrFL.DocumentPrefix + "'", false, false);
				}
				// After this loop each side's declaredCount is the number of levels to drop:
				// closing tags at the previous tail and opening tags at the current head.
				for (int i = 0; i < minc; i++)
				{
					string currentTag = "<" + ctags.EntityNames[i] + ctags.EntityValues[i] + ">";
					bool rootElemIsDifferent = !UiHelper.IsSameElement(CurrFL.EntityValues[i], currentTag, CurrFL.EntityNames[i], ctags.EntityNames[i]);
					// A root that differs from the previous fragment but has the same name still
					// counts as the same when it matches the first fragment's root.
					if (rootElemIsDifferent && !SecondChance && i == 0 && CurrFL.EntityNames[i] == ctags.EntityNames[i])
					{
						bool rootElemIsDifferent2 = !UiHelper.IsSameElement(t1, currentTag, t0, ctags.EntityNames[i]);
						if (!rootElemIsDifferent2)
						{
							rootElemIsDifferent = false;
						}
					}
					//--------корневые элементы разные---------
					if (rootElemIsDifferent)
					{
						// Once SecondChance is set, a later root equal to the first fragment's
						// root drops that head's root tag (1) and keeps the previous tail's
						// closing tags (0), which clears SecondChance.
						if (SecondChance == true && i == 0)
						{
							bool firstRootElemIsDifferent = !UiHelper.IsSameElement(t1, currentTag, t0, ctags.EntityNames[i]);
							if (!firstRootElemIsDifferent)
							{
								ctags.declaredCount = 1;
								TagsLst.declaredCount = 0;
								SecondChance = false; break;
							}
						}
					}
					//--------корневые элементы разные---------
					if (rootElemIsDifferent)
					{
						if (i == 0)
						{
							AddMessage("Info: Root elements differs in adjacent fragments ("
								+ UiHelper.CompactPath(CurrFL.DocumentPrefix) + " : " + UiHelper.CompactPath(ctags.DocumentPrefix) + ")", false, true);
						}
						else
						{
							AddMessage("Info: Elements differs (" + CurrFL.EntityValues[i] + " vs. " + currentTag + ") in adjacent fragments (" + UiHelper.CompactPath(CurrFL.DocumentPrefix) + " : " + UiHelper.CompactPath(ctags.DocumentPrefix) + ")", false, true);
						}
						// On the first root mismatch the previous root's closing tag is dropped
						// (1) and the current root is kept (0). SecondChance stays set, so the
						// first fragment's root closing tag is appended at the very end unless a
						// later join clears it.
						if (i == 0 && !SecondChance)
						{
							ctags.declaredCount = 0;
							TagsLst.declaredCount = 1;
							SecondChance = true;
							break;
						}
						// A mismatch below the root keeps only the i outer levels shared and drops
						// nothing deeper.
						TagsLst.declaredCount = i;
						ctags.declaredCount = i;
						break;
					}
				}
			}
			begTagsList[Fragcount - 1].declaredCount = 1;
			//----search for begining of summary file and generate it---------------
			try
			{
				// FileMode.Create truncates an existing OutFile; any exception in the write pass
				// is reported as an error and sets IsOkBad.
				using (FileStream fstrm = new FileStream(OutFile, FileMode.Create, FileAccess.Write))
				{
					//----------готовить файл итогового документа----------
					Encoding encoding = tagslists[0].TextEncoding;
					for (count = 1; count <= Fragcount; count++)
					{
						if (CancelRequested)
						{
							AddMessage("Info: Cancelled by user", false, true);
							Finished = true; return;
						}
						Progress = 65 + (int)(35d * count / Fragcount);
						ctags = tagslists[count - 1];
						string Fragname = ctags.DocumentPrefix;
						TagsLst = begTagsList[count - 1];
						cnt = ctags.declaredCount;
						if (cnt > 0)
						{
							// The copy starts just after the last dropped opening tag. E.g. a tag
							// at byte 120 whose stored text is "<doc a=\"1\">\r\n" (13 bytes)
							// gives offset 133; boffset is the same point in characters.
							offset = ctags.EntityOffsets[cnt - 1] + ctags.TextEncoding.GetByteCount(ctags.EntitySystemIds[cnt - 1]);
							boffset = ctags.EntityLines[cnt - 1] + ctags.EntitySystemIds[cnt - 1].Length;
						}
						else
						{
							// With nothing to drop, the copy starts at the first recorded opening
							// tag, so this fragment keeps its root.
							offset = ctags.EntityOffsets[0];
							boffset = ctags.EntityLines[0];
						}
						//insert old text
						if (count == 1)
						{
							// The first fragment is copied from its start, prolog and root tag
							// included.
							offset = 0; boffset = 0;
							// The prolog is rewritten only when there are gathered declarations to
							// add or the DOCTYPE text comes from another fragment.
							if (docentities.Count > 0 || summaryCommentBreaker == true)
							{
								StringBuilder sb1 = new StringBuilder();
								foreach (string s in docentities)
								{
									sb1.Append(s);
								}
								string sbnew = sb1.ToString();
								// Finds where to insert declarations in the DOCTYPE text. For
								// "<!DOCTYPE a [\r\n<!ENTITY x \"y\">\r\n]>\r\n", the last '>'
								// ends "]>", the one before it ends the ENTITY line, and skipping
								// its CR LF puts the point just before ']'.
								int positionBeforeCommentText = join_position.LastIndexOf('>');
								if (positionBeforeCommentText < 0)
								{
									positionBeforeCommentText = join_position.Length;
								}
								positionBeforeCommentText = join_position.LastIndexOf('>', positionBeforeCommentText - 1);
								if (positionBeforeCommentText < 0)
								{
									positionBeforeCommentText = join_position.LastIndexOf(']');
									if (positionBeforeCommentText < 0)
									{
										positionBeforeCommentText = join_position.Length - 1;
									}
									else
									{
										positionBeforeCommentText -= 1;
									}
								}
								else
								{
									positionBeforeCommentText += 1;

									if (join_position[positionBeforeCommentText] == '\r')
									{
										positionBeforeCommentText += 1;
									}
									if (join_position[positionBeforeCommentText] == '\n')
									{
										positionBeforeCommentText += 1;
									}
								}
								// No DOCTYPE in the first fragment: its bytes are copied up to the
								// end of its XML declaration (or startOffset), then the whole
								// DOCTYPE text, with declarations inserted, is written.
								if (ctags.LastNameStart < 0)//метка приклеивания (отсутствует)
								{
									long large_length = ctags.LastEntityStart;
									long small_length = ctags.LastEntityEnd;

									if (large_length < 0)//метка приклеивания (отсутствует)
										large_length = ctags.startOffset;

									if (small_length < 0)//метка приклеивания (отсутствует)
										small_length = ctags.Length;
									aoffset = large_length;
									eoffset = small_length;
									sbnew = join_position.Substring(0, positionBeforeCommentText) + sbnew + join_position.Substring(positionBeforeCommentText);
									WriteFragmentRange(Fragname, ctags.TextEncoding, offset, aoffset, boffset, eoffset, true, fstrm, sbnew, encoding);

								}
								else
								{
									// With a DOCTYPE, the file is copied up to the insertion
									// point, located by adding the prefix length to the DOCTYPE
									// start in bytes (aoffset) and characters (eoffset), and then
									// the declarations alone are written.
									aoffset = ctags.LastNameStart + ctags.TextEncoding.GetByteCount(join_position.Substring(0, positionBeforeCommentText));
									eoffset = ctags.LastValueStart + positionBeforeCommentText;
									WriteFragmentRange(Fragname, ctags.TextEncoding, offset, aoffset, boffset, eoffset, true, fstrm, sbnew, encoding);
								}
								// The main copy for the first fragment resumes at the insertion
								// point, so the rest of its DOCTYPE and body follow the added
								// declarations.
								offset = aoffset;
								boffset = eoffset;

							}
						}
						// End positions are counted back from the end of the file, not from its
						// start.
						cnt = TagsLst.declaredCount;
						if (cnt > 0)
						{
							aoffset = TagsLst.EntityOffsets[cnt - 1];
							eoffset = TagsLst.EntityLines[cnt - 1];
						}
						else
						{
							// With no closing tags to drop, the copy stops where ScanTrailingTags
							// placed ReadPosition/WritePosition, the start of a SplitDepth comment
							// and the line break before it.
							aoffset = TagsLst.ReadPosition;
							eoffset = TagsLst.WritePosition;
						}
						// The last fragment is always copied to its end, whatever its
						// declaredCount.
						if (count == Fragcount)
						{
							aoffset = 0;
							eoffset = 0;
						}
						string AfterRootclosetext = "";
						if (count == Fragcount)
						{
							// If a root mismatch was never resolved, the first fragment's root
							// closing tag, with its stored line break, closes the document.
							if (SecondChance)
							{
								AfterRootclosetext = begTagsList[0].EntitySystemIds[0];
							}
						}
						if (ctags.TextEncoding.EncodingName != encoding.EncodingName)
						{
							AddMessage("Info: Different encoding in '" + UiHelper.CompactPath(ctags.DocumentPrefix) + "'", false, true);
						}
						// nc is false here, so aoffset and eoffset are read as distances from the
						// end of the file.
						WriteFragmentRange(Fragname, ctags.TextEncoding, offset, aoffset, boffset, eoffset, false, fstrm, AfterRootclosetext, encoding);
					}
				}
			}
			catch (Exception ex)
			{
				AddMessage(ex.Message, true, false);
				IsOkBad = true;
			}
			Finished = true;
			Progress = 100;
		}

		/// <summary>
		/// Reads the whole fragment in chunks of chunkLength characters. ParseFlatChunk fills
		/// element names and attribute texts down to depth, and every reader error is reported as
		/// an error. The result's declaredCount equals the number of names found.
		/// </summary>
		public DtdEntityParser LoadFragment(string fragmentPath, int chunkLength, int depth)
		{
			ChunkedXmlReader reader = new ChunkedXmlReader(fragmentPath, chunkLength);
			List<int> positions = new List<int>();
			List<string> attributes = new List<string>();
			List<string> names = new List<string>();
			DtdEntityParser res = new DtdEntityParser(Encoding.Default, 0, 0, 0);
			int consumed;
			do
			{
				consumed = reader.ParseFlatChunk(positions, attributes, names, depth);
				if (reader.Errors.Count > 0)
				{
					foreach (string error in reader.Errors)
					{
						AddMessage(error + " Please check the fragment " + fragmentPath, true, false);
					}
				}
				// A negative consumed count ends reading even if text remains.
				if (consumed < 0)
					break;
				// Dropping the consumed characters lets the next ParseFlatChunk continue from
				// where the last one stopped.
				reader.DropLeadingChars(consumed);
			}
			while (reader.TextLength > 0);
			res.EntityNames = new List<string>(names);
			res.EntityValues = new List<string>(attributes);
			res.declaredCount = names.Count;
			reader.Dispose();
			return res;
		}

		/// <summary>
		/// Decodes the first bufferLength bytes into headText and a tail into tailText. For files
		/// no longer than the buffer both are the same text and the result is true. For larger
		/// files tailText ends up as the final bufferLength bytes decoded from their first byte,
		/// and the result is false. integrate ignores the return value.
		/// </summary>
		public bool TryReadFileEnds(string fragmentPath, int bufferLength, Encoding cp, out string headText, out string tailText)
		{
			long tailStart, fileLength;
			int bytesRead;
			string candidate;
			bool result = false;
			byte[] buffer = new byte[bufferLength];
			headText = "";
			tailText = "";
			if (File.Exists(fragmentPath))
			{
				using (FileStream rdrt = new FileStream(fragmentPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					fileLength = rdrt.Length;
					bytesRead = rdrt.Read(buffer, 0, bufferLength);
					headText = cp.GetString(buffer, 0, bytesRead);
					if (fileLength <= bufferLength)
					{
						tailText = headText;
						result = true;
					}
					else
					{
						tailStart = fileLength - bufferLength;
						rdrt.Seek(tailStart, SeekOrigin.Begin);
						bytesRead = rdrt.Read(buffer, 0, bufferLength);
						for (int shift = 0; shift < 8; shift++)
						{
							candidate = cp.GetString(buffer, shift, bytesRead - shift);
							if (candidate.IndexOf("</", StringComparison.Ordinal) >= 0 || candidate.IndexOf("/>", StringComparison.Ordinal) >= 0)
							{
								if (candidate.IndexOf('\0') < 0)
								{
									tailText = candidate;
									result = true;
									break;
								}
							}
						}
						result = false;
						tailText = cp.GetString(buffer, 0, bytesRead);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Walks backward from the end of the tail text, recording each closing tag from the
		/// outermost inward. Each tag's name, its text and its distance from the end in bytes
		/// (EntityOffsets) and characters (EntityLines) are stored. Comments, processing
		/// instructions and CDATA sections are stepped over. A comment carrying SplitDepth sets
		/// declaredCount and limits how many closing tags are collected.
		/// </summary>
		public DtdEntityParser ScanTrailingTags(string fraginment_text, Encoding cp, int zbytelen, int symbollen)
		{
			DtdEntityParser res = new DtdEntityParser(cp, zbytelen, symbollen, -2);
			int len = 0, len1 = 0; string temp;
			int pos_begin;
			int ctlns_len = -2; int flagpresentAttr = 0;
			while (true)
			{
				bool doit = true;
				int pos_end_closetag = fraginment_text.LastIndexOf('>');
				// get the last char of fragment,
				if (pos_end_closetag >= 2)
				{
					temp = fraginment_text.Substring(pos_end_closetag - 2, 3);

					// A trailing comment is skipped as a whole; its SplitDepth value is read only
					// while flagpresentAttr is 0, i.e. before any closing tag has been recorded
					// and before another value was accepted.
					if (temp == "-->")
					{
						int pos_begin_comment = fraginment_text.LastIndexOf("<!--", pos_end_closetag - 1, StringComparison.Ordinal);
						if (pos_begin_comment < 0)
						{
							checkErrorNotWellFormed();
						}
						else
						{
							pos_end_closetag = pos_begin_comment;//move to begin comment
						}
						//processing the attribute SplitDepth
						if (pos_begin_comment >= 0)
						{
							if (flagpresentAttr == 0)
							{
								temp = fraginment_text.Substring(pos_end_closetag);
								int sd = temp.IndexOf("SplitDepth", StringComparison.Ordinal);
								if (sd >= 0)
								{
									sd += "SplitDepth".Length;
									sd = temp.IndexOf('=', sd);
									if (sd >= 0)
									{
										temp = temp.Substring(sd + 1).Trim();
										// Takes the first optionally negative integer after '=',
										// so SplitDepth="2" gives 2; a parse failure leaves
										// declaredCount at -2.
										temp = Regex.Match(temp, @"-?\d+").Value;
										bool tryint = Int32.TryParse(temp, out ctlns_len);
										if (tryint == false)
											ctlns_len = -2;
										else
										{
											flagpresentAttr = 1;
											// Backs up over a CR LF or LF before the comment so
											// ReadPosition and WritePosition also cover that line
											// break.
											int x = pos_end_closetag;
											if (x >= 2)
											{
												if (fraginment_text.Substring(x - 2, 2) == "\r\n")
												{
													x = x - 2;
												}
												else if (fraginment_text.Substring(x - 1, 1) == "\n")
												{
													x = x - 1;
												}
											}
											res.ReadPosition = cp.GetByteCount(fraginment_text.Substring(x));
											res.WritePosition = fraginment_text.Length - x;
										}
										res.declaredCount = ctlns_len;
									}
								}
							}
						}
						doit = false;
					}
					else if (temp.EndsWith("?>", StringComparison.Ordinal))
					{
						pos_begin = fraginment_text.LastIndexOf("<?", pos_end_closetag - 1, StringComparison.Ordinal);
						if (pos_begin >= 0)
						{
							pos_end_closetag = pos_begin;
						}
						else
						{
							checkErrorNotWellFormed();
						}
						doit = false;
					}
					else if (temp == "]]>")
					{
						pos_begin = fraginment_text.LastIndexOf("<![CDATA[", pos_end_closetag - 1, StringComparison.Ordinal);
						if (pos_begin >= 0)
						{
							pos_end_closetag = pos_begin;
						}
						else
						{
							checkErrorNotWellFormed();
						}
						doit = false;
					}
					if (!doit)
					{
						// Skipped text still adds to len and len1, keeping later offsets measured
						// from the original end.
						temp = fraginment_text.Substring(pos_end_closetag);
						len += cp.GetByteCount(temp);
						len1 += temp.Length;
						fraginment_text = fraginment_text.Remove(pos_end_closetag);
					}
				}
				if (doit)
				{
					if (pos_end_closetag >= 0)
						pos_end_closetag = fraginment_text.LastIndexOf('<', pos_end_closetag);
					if (pos_end_closetag >= 0)
					{
						#region получение строки
						temp = fraginment_text.Substring(pos_end_closetag);
						len += cp.GetByteCount(temp);

						#endregion получение строки
						#region разбор строки - определение тэгов завершения корневого эл-та
						len1 += temp.Length;
						// The first tag that is not a closing tag ends the scan; everything before
						// it is content.
						if (!temp.StartsWith("</", StringComparison.Ordinal))
						{
							break;
						}
						int currentPos = temp.IndexOf('>');
						if (currentPos <= 0)
						{
							checkErrorNotWellFormed();
							break;
						}
						res.EntityNames.Add(temp.Substring(2, currentPos - 2));
						res.EntitySystemIds.Add(temp.Substring(0, currentPos + 1));
						res.EntityValues.Add("");
						int mpf = (res.EntityNames.Count);
						// Only the outermost closing tag takes the line break that follows it into
						// its stored text.
						if (mpf == 1)
						{
							string check_crnl_char = temp.Substring(currentPos);

							if (check_crnl_char.StartsWith(">\r\n", StringComparison.Ordinal))
							{
								res.EntitySystemIds[mpf - 1] += "\r\n";
							}
							if (check_crnl_char.StartsWith(">\n", StringComparison.Ordinal))
							{
								res.EntitySystemIds[mpf - 1] += "\n";
							}
						}
						// Once SplitDepth closing tags are recorded, the innermost one also takes
						// the line break before it, and the scan stops. With SplitDepth 2 it stops
						// after the second closing tag.
						if (ctlns_len >= 0)
						{
							if (mpf >= ctlns_len)
							{
								temp = fraginment_text.Substring(pos_end_closetag - 2, 2);
								if (temp == "\r\n")
								{
									res.EntitySystemIds[mpf - 1] = "\r\n" + res.EntitySystemIds[mpf - 1];
									len += cp.GetByteCount("\r\n");
									len1 += 2;
								}
								else if (temp.StartsWith("\n", StringComparison.Ordinal))
								{
									res.EntitySystemIds[mpf - 1] = "\n" + res.EntitySystemIds[mpf - 1];
									len += cp.GetByteCount("\n");
									len1++;
								}
								res.EntityOffsets.Add(len);
								res.EntityLines.Add(len1);
								break;
							}
						}

						// Example: a tail "…</sec>\r\n</doc>\r\n" gives offsets 8 for </doc> and
						// 16 for </sec>. A declaredCount of 1 therefore ends the copy 8 bytes
						// before the end, dropping "</doc>\r\n".
						res.EntityOffsets.Add(len);
						res.EntityLines.Add(len1);
						//-- remove the current tag from the end of the fragment, for next searches in "while(true)" loop.
						fraginment_text = fraginment_text.Remove(pos_end_closetag);
						flagpresentAttr = 1;
						#endregion разбор строки - определение тэгов завершения корневого эл-та
					}
					else
					{
						checkErrorNotWellFormed();
					}
					// No '<' left before the last '>' ends the scan.
					if (pos_end_closetag < 0)
						break;
				}
			}
			res.EnsureNonEmpty();

			return res;
		}

		/// <summary>
		/// Scans the head text forward, recording opening tags whose names equal tlstFL's names at
		/// the same depth. Each gets its attribute text, full tag text and start in bytes and
		/// characters, and declaredCount counts them. It also records where the XML declaration
		/// ends and where the DOCTYPE text lies. Parsing stops at the first closing or self-closing
		/// tag, at a name mismatch, or after tlstFL.NameCount matches.
		/// </summary>
		public DtdEntityParser ParseFragmentTags(string fraginment_text, Encoding cp, int zbytelen, int symbollen, DtdEntityParser tlstFL)
		{
			DtdEntityParser res = new DtdEntityParser(cp, zbytelen, symbollen, 0);
			int pos_beg_chbx = 0;

			int pos_before, first_space, pos_sd = 0, temp_int,
				pos_end_closetag, position_whitspac = 0,
				ctlns_len2 = tlstFL.NameCount;
			bool last = false;
			string temp, firstchars;
			char char_at_pos;
			do
			{
				pos_end_closetag = fraginment_text.IndexOf('<', pos_beg_chbx);

				if (pos_end_closetag >= 0)
				{
					char_at_pos = fraginment_text[pos_end_closetag + 1];
					switch (char_at_pos)
					{
						//создание завершающего эл-та.
						case '/':
							if (res.NameCount == 0)
								checkErrorNotWellFormed();
							last = true;
							break;
						//------xml declaration---------
						case '?':
							// Only the first "<?xml " declaration is recorded. LastEntityStart
							// gets the byte position and LastEntityEnd the character position just
							// past it and its line break; other processing instructions are
							// stepped over.
							pos_before = pos_end_closetag;
							pos_end_closetag = fraginment_text.IndexOf("?>", pos_end_closetag + 1, StringComparison.Ordinal);
							if (res.LastEntityStart < 0
								&& fraginment_text.Substring(pos_before).StartsWith("<?xml", StringComparison.Ordinal)
								&& Char.IsWhiteSpace(fraginment_text[pos_before + 5]))
							{
								if (pos_end_closetag >= 0)
								{
									//trimm line feed after xml declaration
									position_whitspac = fraginment_text.IndexOfAny(new char[] { '\r', '\n', '<' }, pos_end_closetag);
									if (position_whitspac >= 0)
									{
										if (fraginment_text[position_whitspac] == '\r')
										{
											position_whitspac++;
										}
										if (fraginment_text[position_whitspac] == '\n')
										{
											position_whitspac++;
										}
										res.LastEntityStart = cp.GetByteCount(fraginment_text.Substring(0, position_whitspac));
										res.LastEntityEnd = position_whitspac;
									}
									else
									{
										res.LastEntityStart = cp.GetByteCount(fraginment_text.Substring(0, pos_end_closetag));
										res.LastEntityEnd = pos_end_closetag;
									}
								}
							}
							break;
						//------------
						case '!':

							// firstchars keeps up to 10 characters, enough to test for the
							// comment, CDATA and DOCTYPE openers.
							firstchars = fraginment_text.Substring(pos_end_closetag, Math.Min(fraginment_text.Length - pos_end_closetag, 10));
							//------comment section--------
							if (firstchars.StartsWith("<!--", StringComparison.Ordinal))
							{
								position_whitspac = fraginment_text.IndexOf("-->", pos_end_closetag + 2, StringComparison.Ordinal);
								if (position_whitspac < 0)
								{
									checkErrorNotWellFormed();
									pos_end_closetag += 4;
								}
								else
								{
									pos_end_closetag = position_whitspac + 2;
								}
							}
							//--------------
							//------CDATA section--------
							if (firstchars.StartsWith("<![CDATA[", StringComparison.Ordinal))
							{
								position_whitspac = fraginment_text.IndexOf("]]>", pos_end_closetag + 2, StringComparison.Ordinal);
								if (position_whitspac < 0)
								{
									checkErrorNotWellFormed();
									pos_end_closetag += 4;
								}
								else
								{
									pos_end_closetag = position_whitspac + 2;
								}
							}
							//-----SYSTEM OR PUBLIC--------
							if (firstchars.StartsWith("<!DOCTYPE", StringComparison.Ordinal))
							{
								// A DOCTYPE with an internal subset is taken through ']' and the
								// following '>', then through one line break. SourceText holds
								// that text, with its start in bytes (LastNameStart) and
								// characters (LastValueStart).
								position_whitspac = fraginment_text.IndexOfAny(new char[] { '[', '>' }, pos_end_closetag + 1);
								if (position_whitspac < 0)
								{
									checkErrorNotWellFormed();
									pos_end_closetag += 4;
								}/*------EXISTING ENTITY TAGS DECLARATIONS------*/
								else
								{
									if (fraginment_text[position_whitspac] == '[')
									{
										position_whitspac = fraginment_text.IndexOf(']', position_whitspac + 1);
										if (position_whitspac < 0)
										{
											checkErrorNotWellFormed();
											pos_end_closetag += 4;
										}
										else
										{
											position_whitspac = fraginment_text.IndexOf('>', position_whitspac + 1);
											int pos_begining_spaces = fraginment_text.IndexOfAny(new char[] { '\r', '\n', '<' }, position_whitspac);
											if (pos_begining_spaces >= 0)
											{
												if (fraginment_text[pos_begining_spaces] == '\r')
												{
													pos_begining_spaces++;
												}
												if (fraginment_text[pos_begining_spaces] == '\n')
												{
													pos_begining_spaces++;
												}
												position_whitspac = pos_begining_spaces - 1;

											}

										}
									}
									if (position_whitspac < 0)
									{
										checkErrorNotWellFormed();
										pos_end_closetag += 4;
									}
									else
									{
										res.SourceText = fraginment_text.Substring(pos_end_closetag, position_whitspac - pos_end_closetag + 1);
										res.LastNameStart = cp.GetByteCount(fraginment_text.Substring(0, pos_end_closetag));
										res.LastValueStart = pos_end_closetag;
										pos_end_closetag = position_whitspac;

									}
								}
							}
							//--------------

							break;
						default:
							position_whitspac = fraginment_text.IndexOf('>', pos_end_closetag + 1);
							if (position_whitspac < 0)
							{
								//error - no matching closing tag found
								checkErrorNotWellFormed();
								last = true;
							}
							else
							{
								if (fraginment_text[position_whitspac - 1] == '/')
								{
									if (res.NameCount == 0)
										checkErrorNotWellFormed();
									last = true;
								}
								else
								{
									first_space = fraginment_text.IndexOfAny(new char[] { '>', ' ', '\t', '\r', '\n' }, pos_end_closetag + 1);
									temp = fraginment_text.Substring(pos_end_closetag + 1, first_space - pos_end_closetag - 1);
									// The tag at depth pos_sd must carry the same name as the
									// previous tail's closing tag at that depth to count as a
									// shared wrapper level.
									if (temp == tlstFL.EntityNames[pos_sd])
									{

										res.EntityNames.Add(temp);
										res.EntityValues.Add(fraginment_text.Substring(first_space, position_whitspac - first_space));
										res.EntitySystemIds.Add(fraginment_text.Substring(pos_end_closetag, position_whitspac - pos_end_closetag + 1));
										res.EntityOffsets.Add((long)cp.GetByteCount(fraginment_text.Substring(0, pos_end_closetag)));
										res.EntityLines.Add(pos_end_closetag);
										res.declaredCount++;
										pos_sd++;
										pos_end_closetag = position_whitspac;
									}
									else
									{
										// A first tag that does not match is still recorded as
										// this fragment's root with declaredCount 1, so the
										// comparison pass can test it.
										if (res.NameCount == 0)
										{
											res.EntityNames.Add(temp);
											res.EntityValues.Add(fraginment_text.Substring(first_space, position_whitspac - first_space));
											res.EntitySystemIds.Add(fraginment_text.Substring(pos_end_closetag, position_whitspac - pos_end_closetag + 1));
											res.EntityOffsets.Add((long)cp.GetByteCount(fraginment_text.Substring(0, pos_end_closetag)));
											res.EntityLines.Add(pos_end_closetag);
											res.declaredCount = 1;
										}
										last = true;
									}
								}
								// After as many matches as tlstFL.NameCount, up to two following
								// line breaks join the last tag's text so they are dropped with
								// it. For "<sec>\n\n<p>" both are taken; for "<sec>\r\n  <p>" only
								// CR LF is.
								if (pos_sd >= ctlns_len2)
								{
									position_whitspac = res.EntitySystemIds.Count - 1;
									string spaces = res.EntitySystemIds[position_whitspac];
									firstchars = fraginment_text.Substring(pos_end_closetag + 1, 4);
									for (temp_int = 1; temp_int <= 2; temp_int++)
									{
										if (firstchars.StartsWith("\r\n", StringComparison.Ordinal))
										{
											spaces += "\r\n"; firstchars = firstchars.Remove(0, 2);
										}
										else
										{
											if (firstchars.StartsWith("\n", StringComparison.Ordinal))
												spaces += "\n";
											firstchars = firstchars.Remove(0, 1);
										}
									}
									res.EntitySystemIds[position_whitspac] = spaces;
									last = true;
								}
							}
							break;
					}


					// Scanning resumes after the construct just handled, whose end
					// pos_end_closetag now points at.
					pos_beg_chbx = pos_end_closetag + 1;
					if (last)
						break;
				}
				else
				{
					//error - no matching opening tag found
					checkErrorNotWellFormed();
				}
			}
			while (pos_end_closetag >= 0);
			res.EnsureNonEmpty();
			return res;
		}

		/// <summary>
		/// Returns the names of entities declared in the document's DOCTYPE, or an empty list when
		/// there is no DOCTYPE.
		/// </summary>
		public List<string> GetEntityNames(XmlDocument grancl)
		{
			List<string> llstg_entities = new List<string>();

			XmlDocumentType docType = grancl.DocumentType;
			XmlNamedNodeMap entities;
			if (docType != null)
			{
				entities = docType.Entities;
				if (entities != null)
				{
					foreach (XmlNode ent in entities)
					{
						llstg_entities.Add(ent.Name);
					}
				}
			}
			return llstg_entities;
		}

		/// <summary>
		/// Copies raw bytes from posn to an end point. With nc true blln is that end as an absolute
		/// offset; otherwise it is a distance from the file end, so length 1000 and blln 8 copy up
		/// to byte 992. Reads go through a 1 MiB buffer.
		/// </summary>
		private void copyLongPartToOutStream(string rfl, long posn, long blln, bool nc, FileStream rfstrm)
		{
			int arrayLength = 1048576;//1 Mb
			int bytesRead;
			long remainingByteLength;
			byte[] my_framebuffer = new byte[arrayLength];
			using (FileStream rdrt = new FileStream(rfl, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				if (!nc)
				{
					blln = rdrt.Length - blln;
				}
				remainingByteLength = blln - posn;
				rdrt.Seek(posn, SeekOrigin.Begin);
				while (remainingByteLength > 0)
				{
					if (arrayLength > remainingByteLength)
						arrayLength = (int)remainingByteLength;
					bytesRead = rdrt.Read(my_framebuffer, 0, arrayLength);
					rfstrm.Write(my_framebuffer, 0, bytesRead);
					remainingByteLength -= bytesRead;
				}
			}
		}

		/// <summary>
		/// Copies a character range by decoding with enc and re-encoding with encd. With nc true it
		/// copies offsn minus boffsn characters from positn. Otherwise it copies to the end of the
		/// file and leaves off the last offsn characters.
		/// </summary>
		private void copyShortPartToOutStream(string lcrn, Encoding enc, long positn, long boffsn,
			long offsn, bool nc, FileStream outstrm, Encoding encd)
		{
			int arrayLength = 1048576;//1 Mb
			int str_read;
			int shrt;
			long lng;
			if (nc)
			{
				shrt = 1;
				lng = offsn - boffsn;
			}
			else
			{
				// For the trailing case the buffer grows to at least 1.2 times offsn characters,
				// so the characters to leave off fit within the last two reads that the
				// end-of-stream branch trims.
				shrt = (int)(offsn * 1.2);
				lng = 1;
			}

			if (arrayLength < shrt)
				arrayLength = shrt;

			char[] my_readbuffer1 = new char[arrayLength];
			char[] my_readbuffer2 = new char[arrayLength];
			using (FileStream rdrt = new FileStream(lcrn, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				rdrt.Seek(positn, SeekOrigin.Begin);
				using (StreamReader srdr = new StreamReader(rdrt, enc))
				{
					if (nc)
					{
						while (lng > 0)
						{
							str_read= srdr.Read(my_readbuffer1, 0, arrayLength);
							if (lng >= str_read)
							{
								outstrm.Write(encd.GetBytes(my_readbuffer1),
										  0, encd.GetByteCount(my_readbuffer1));
								lng -= str_read;
							}
							else
							{
								outstrm.Write(encd.GetBytes(my_readbuffer1),
										  0, encd.GetByteCount(my_readbuffer1,0,(int)lng));
								lng = 0;
							}
						}

					}
					else
					{
						//skip opening tag
						str_read = srdr.Read(my_readbuffer1, 0, arrayLength);
						while (lng > 0)
						{
							// One buffer is held back: each pass writes the previous read only
							// when the stream has more, so the final two reads stay available for
							// trimming.
							int nextLength = srdr.Read(my_readbuffer2, 0, arrayLength);
							// Continue if not end of file
							if(!srdr.EndOfStream)
							{
								outstrm.Write(encd.GetBytes(my_readbuffer1),
									  0, encd.GetByteCount(my_readbuffer1));
								my_readbuffer2.CopyTo(my_readbuffer1, 0);
								str_read = nextLength;
							}
							else
							{
								// At the end, lng is what remains of the last read after removing
								// offsn characters. If that is not positive, the removal reaches
								// into the held-back buffer, which is cut to str_read plus lng
								// characters.
								lng = nextLength - offsn;
								if (lng > 0)
								{
									outstrm.Write(encd.GetBytes(my_readbuffer1),
									  0, encd.GetByteCount(my_readbuffer1));
									outstrm.Write(encd.GetBytes(my_readbuffer2),
									  0, encd.GetByteCount(my_readbuffer2, 0, (int)lng));
								}
								else
								{
									lng = str_read + lng;

									outstrm.Write(encd.GetBytes(my_readbuffer1),
									  0, encd.GetByteCount(my_readbuffer1,0,(int)lng));
								}
								lng = 0;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes one fragment range to outstrm, then appends toAppend encoded with encd. Equal
		/// encodings copy bytes using positn and alln. Otherwise characters are copied using boffsn
		/// and offsn, so callers pass both byte and character positions for the same range.
		/// </summary>
		public void WriteFragmentRange(string lcrn, Encoding enc, long positn, long alln, long boffsn,
			long offsn, bool nc, FileStream outstrm, string toAppend, Encoding encd)
		{
			// Encodings are compared by EncodingName; only the byte copy path uses the byte
			// offsets.
			if (enc.EncodingName == encd.EncodingName)
			{
				copyLongPartToOutStream(lcrn, positn, alln, nc, outstrm);
			}
			else
			{
				copyShortPartToOutStream(lcrn, enc, positn, boffsn, offsn, nc, outstrm, encd);
			}
			if (toAppend.Length > 0)
				outstrm.Write(encd.GetBytes(toAppend), 0, encd.GetByteCount(toAppend));
		}

	}
}
