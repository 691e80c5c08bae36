/*
 * Runs two checks over the paths produced by a PathJoinState, reporting through the base class's
 * AddMessage, Progress, CancelRequested and Finished. Each check resets the state, reads paths
 * until it gets an empty one and updates progress for each path. It stops on cancel, and sets
 * Finished both on cancel and at the end. One check parses each existing file as XML; the other
 * lists every path as found or missing.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;

namespace XmlEditor
{
  public class XmlFileChecker : FileCheckerBase
  {
    public XmlFileChecker()
    {
    }

    public void CheckWellFormed(PathJoinState pathState)
    {
      int i = 0, errorCount = 0, totalCount = pathState.TotalCount;
      StreamReader reader = null;
      Encoding readEncoding = null;
      PreservingXmlDocument document = new PreservingXmlDocument();
      // With no XmlResolver, external DTDs and entities are not fetched while parsing.
      document.XmlResolver = null;
      document.PreserveWhitespace = false;

      string path;
      pathState.Reset();
      while ((path = pathState.NextPath()).Length > 0)
      {
        if (CancelRequested) { AddMessage("Info: Cancelled by user", false, true); Finished = true; return; }
        // Progress is a percentage of the state's total, so path 3 of 4 gives 75. Every path read
        // counts toward i, including paths that do not exist, which are skipped without a message.
        i++; Progress = (int)(100.0 * i / totalCount);

        // check if file or folder is existent
        if (UiHelper.Exists(path) == true)
        {
          Exception accessError;
          accessError = UiHelper.CheckFileAccess(path);
          if (accessError != null)
          {
            errorCount++;
            AddMessage(path + ": "+ accessError.Message, true, false);
            continue;
          }

          Encoding fileEncoding = UiHelper.DetectEncoding(path);
          // The decoder fallback gets the byte width of one character in the detected encoding (1
          // for UTF-8, 2 for UTF-16) and '?' as its replacement. It records whether it was used.
          CharDecoderFallback fallback = new CharDecoderFallback(fileEncoding.GetByteCount("A"), '?');
          readEncoding = Encoding.GetEncoding(fileEncoding.CodePage, System.Text.EncoderFallback.ReplacementFallback, fallback);
          try
          {
            using (reader = new StreamReader(path, readEncoding))
            {
              document.LoadXml(reader.ReadToEnd());
            }

            // If bytes could not be decoded, the text just parsed may differ from the file.
            // Loading the file directly lets XmlDocument choose the encoding itself, and a failure
            // there counts as an error.
            if (fallback.FallbackUsed == true)
            {
              try
              {
                document.Load(path);
              }
              catch (Exception loadError)
              {
                errorCount++;
                // not well formed since unknown character - replacement character inserted
                AddMessage("'" + path + "': " + loadError.Message, false, false);
              }
            }
          }
          catch (Exception parseError)
          {
            errorCount++;
            // not well formed since syntax problems
            AddMessage("Not well-formed file '" + path + "': " + parseError.Message, true, false);
          }
        }
      }

      // A summary is added only when no file failed. When no path was read at all, the message
      // points to the joining definition.
      if (i > 0)
      {
        if (errorCount == 0)
        {
          AddMessage("Info: All (" + i.ToString() + ") existed files are well-formed.", false, true);
        }
      }
      else
      {
        AddMessage("Info: No files for testing - please check the joining definition file.", false, true);
      }

      Finished = true;
    }

    public void CheckFilesExist(PathJoinState pathState)
    {
      int i = 0, missingCount = 0, totalCount = pathState.TotalCount;
      pathState.Reset();

      string path;
      while ((path = pathState.NextPath()).Length > 0)
      {
        if (CancelRequested) { AddMessage("Info: Cancelled by user", false, true); Finished = true; return; }
        i++; Progress = (int)(100.0 * i / totalCount);

        // check if file or folder is existent
        if (UiHelper.Exists(path) == false)
        {
          missingCount++;
          // Missing paths are marked with x and found ones with two spaces, so the listed paths
          // line up.
          AddMessage("x '" + path + "'", false, true);
        }
        else
        {
          AddMessage("  '" + path + "'", false, true);
        }
      }

      if (i > 0)
      {
        if (missingCount == 0)
        {
          AddMessage("Info: All (" + i.ToString() + ") related files exist.", false, true);
        }
        else
        {
          AddMessage(missingCount.ToString() + " file(s) not found.", false, false);
        }
      }
      else
      {
        AddMessage("Info: No files for testing - please check the joining definition file.", false, true);
      }

      Finished = true;
    }
  }
}
