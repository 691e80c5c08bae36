using System;
using System.IO;
using System.Reflection;

namespace XmlEditor
{
    /// <summary>
    /// The start-up check of where the program runs from.
    /// </summary>
    internal static class LocationCheck
    {
        /// <summary>
        /// True when the program file at location cannot be read back as the assembly that is
        /// running: the file is gone, cannot be read, is no longer a valid assembly, or now holds
        /// another assembly or version. An empty location (an assembly loaded from memory) has no
        /// file to check and is not blocked.
        /// </summary>
        public static bool IsBlocked(string location)
        {
            if (string.IsNullOrEmpty(location))
            {
                return false;
            }
            AssemblyName running = Assembly.GetExecutingAssembly().GetName();
            AssemblyName onDisk;
            try
            {
                onDisk = AssemblyName.GetAssemblyName(location);
            }
            catch (IOException)
            {
                return true;
            }
            catch (BadImageFormatException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
            catch (System.Security.SecurityException)
            {
                return true;
            }
            return !string.Equals(onDisk.Name, running.Name, StringComparison.OrdinalIgnoreCase) || onDisk.Version != running.Version;
        }
    }
}
