/*
 * Copies one length-prefixed block of bytes from a source package into a target package. The
 * target's previous content is replaced, and the target's stream is left positioned just past the
 * copied bytes.
 */
namespace VRPCore.Handlers
{
    /// <summary>
    /// Provides extension methods for ZPackage to support reading package data into another ZPackage instance.
    /// Handles buffer management, including resizing when fewer bytes are available.
    /// </summary>
    public static class ZPackageExtensions
    {
        /// <summary>
        /// Reads data from the source package and writes it into the target package.
        /// </summary>
        /// <param name="sourcePackage">The source ZPackage containing length-prefixed data.</param>
        /// <param name="targetPackage">The target ZPackage to populate.</param>
        public static void ReadPackageTo(this ZPackage sourcePackage, ref ZPackage targetPackage)
        {
            // The 32-bit length prefix comes first. Zero or a negative length means an empty
            // block, and the target is emptied.
            int bufferLength = sourcePackage.m_reader.ReadInt32();

            if (bufferLength <= 0)
            {
                targetPackage.m_writer.Flush();
                targetPackage.m_stream.SetLength(0);
                return;
            }

            // Never allocate more than the source package can still provide
            long bytesAvailable = sourcePackage.m_stream.Length - sourcePackage.m_stream.Position;
            // A prefix larger than the bytes remaining is cut down to what remains. For example, a
            // prefix of 1000 with 200 bytes left reads 200, so the prefix alone cannot force a
            // large allocation.
            if (bufferLength > bytesAvailable)
            {
                bufferLength = (int)System.Math.Max(0L, bytesAvailable);
            }

            byte[] buffer = new byte[bufferLength];
            
            // Trim the buffer if fewer bytes were read
            int bytesRead = sourcePackage.m_reader.Read(buffer, 0, bufferLength);
            
            if (bytesRead != bufferLength)
            {
                System.Array.Resize(ref buffer, bytesRead);
            }

            // Flushing first pushes any pending writer output into the stream before SetLength
            // resizes it and the new bytes overwrite it from position zero.
            targetPackage.m_writer.Flush();
            targetPackage.m_stream.SetLength(buffer.Length);
            targetPackage.m_stream.Position = 0;
            targetPackage.m_stream.Write(buffer, 0, buffer.Length);
        }
    }
}
