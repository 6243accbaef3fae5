using NAudio.Wave;

namespace DradaTra.Helpers
{
    /// <summary>
    /// Plays its source over and over: at the end it starts again from the beginning.
    /// </summary>
    public class LoopStream : WaveStream
    {
        private readonly WaveStream sourceStream;

        public LoopStream(WaveStream sourceStream)
        {
            this.sourceStream = sourceStream;
        }

        public override WaveFormat WaveFormat => sourceStream.WaveFormat;

        public override long Length => sourceStream.Length;

        public override long Position
        {
            get => sourceStream.Position;
            set => sourceStream.Position = value;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int totalRead = 0;
            while (totalRead < count)
            {
                int read = sourceStream.Read(buffer, offset + totalRead, count - totalRead);
                if (read == 0)
                {
                    if (sourceStream.Position == 0)
                        break; // an empty source would loop forever
                    sourceStream.Position = 0;
                }
                totalRead += read;
            }
            return totalRead;
        }
    }
}
