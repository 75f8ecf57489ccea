/*
 * Splits a stream into variable-length, content-defined blocks using a Rabin-style rolling
 * polynomial checksum over a sliding window of recent bytes. The constructor or
 * Initialize_Rabin_Polynomial builds a table of powers of the polynomial base and allocates a read
 * buffer and a reusable block buffer. Get_File_Rabin_Polys then reads the stream in chunks,
 * updates the checksum for each byte and hands every finished block to a callback. A block ends at
 * the maximum size, or past the minimum size when the checksum's low bits equal the base, so cut
 * points follow content rather than offsets.
 */
#region

using System;
using System.IO;

#endregion

namespace GarraLia.ProcessToolbox.Modules
{
    internal class RabinSlicing
    {
        #region Constants

        /// <summary>
        /// Hard cap on block length, and also the size of the block buffer, so a block can never
        /// run past its end.
        /// </summary>
        private const int RAB_MAX_BLOCK_SIZE = 2097152;
        // 2MB max blocks size
        private const int RAB_MIN_BLOCK_SIZE = 8192;
        // 8kb min blocks size
        private const int RAB_POLYNOMIAL_REM = 3;
        /// <summary>
        /// A power of two, so subtracting one gives the mask 32767 (the low 15 bits), which matches
        /// the cut pattern for one value out of 32768.
        /// </summary>
        private const int RAB_POLYNOMIAL_AVG_BLOCK_SIZE = 32768;
        // Average block size: 32kb
        private const int RAB_POLYNOMIAL_WIN_SIZE = 48;
        // Rabin window size (for fingerprint)
        private const int RAB_POLYNOMIAL_MIN_WIN_SIZE = 17;
        /// <summary>
        /// Length of the power table; the sliding window size is used as an index into it, so it
        /// must stay below this.
        /// </summary>
        private const int RAB_POLYNOMIAL_MAX_WIN_SIZE = 63;
        /// <summary>
        /// Chunk size for each Stream.Read call; block boundaries are independent of it and may
        /// span chunks.
        /// </summary>
        private const int RAB_FILE_READ_BUF_SIZE = 2097152;

        #endregion

        #region Variables

        // Rabin fingerprinting
        private ulong _rabinPolynomialPrime = RAB_POLYNOMIAL_REM; // Remainder
        private uint _rabinSlidingWindowSize = RAB_POLYNOMIAL_WIN_SIZE; // Window size for fingerprint
        private uint _rabinPolynomialMaxBlockSize = RAB_MAX_BLOCK_SIZE;
        private uint _rabinPolynomialMinBlockSize = RAB_MIN_BLOCK_SIZE;
        private ulong _rabinPolynomialAverageBlockSize = RAB_POLYNOMIAL_AVG_BLOCK_SIZE;
        /// <summary>
        /// Keeps only the low bits of the checksum; this equals "modulo average size" only when the
        /// average size is a power of two.
        /// </summary>
        private ulong _rabinPolynomialAverageBlockMask = (RAB_POLYNOMIAL_AVG_BLOCK_SIZE - 1);
        /// <summary>
        /// While set, Initialize_Rabin_Polynomial_Defaults returns at once, so buffers and the
        /// power table are built only once per configuration.
        /// </summary>
        private bool _rabinPolyInitCompleted;
        /// <summary>
        /// Entry i holds prime^i, e.g. with prime 3 the entries start 1, 3, 9, 27.
        /// </summary>
        private ulong[] _polynomialLookupBuf;
        /// <summary>
        /// Shared with every block passed to the callback; its bytes are overwritten by the next
        /// block.
        /// </summary>
        private byte[] _block;
        private byte[] _fileData;

        #endregion

        #region Constructors

        public RabinSlicing()
        {
            Initialize_Rabin_Polynomial_Defaults();
        }

        #endregion

        public bool Initialize_Rabin_Polynomial_Defaults()
        {
            if (_rabinPolyInitCompleted)
            {
                return true;
            };
            _fileData = new byte[RAB_FILE_READ_BUF_SIZE];
            // Sized from the current maximum, so a new maximum takes effect only after the init
            // flag is cleared.
            _block = new byte[_rabinPolynomialMaxBlockSize];
            _polynomialLookupBuf = new ulong[RAB_POLYNOMIAL_MAX_WIN_SIZE];
            int i;
            ulong j = 1;
            for (i = 0; i < RAB_POLYNOMIAL_MAX_WIN_SIZE; i++)
            {
                _polynomialLookupBuf[i] = j;
                // Powers of 3 pass 64 bits near the 41st entry; the table and checksum rely on
                // ulong arithmetic in C#'s default unchecked context, which wraps modulo 2^64.
                j *= _rabinPolynomialPrime;
            }
            _rabinPolyInitCompleted = true;
            return _rabinPolyInitCompleted;
        }

        /// <summary>
        /// A non-zero mode moves the average size one step toward the maximum, zero moves it one
        /// step toward the minimum, never crossing either bound.
        /// </summary>
        public void Change_Average_Rabin_Block_Size(int incrementMode)
        {
            if (incrementMode != 0)
            {
                if (_rabinPolynomialAverageBlockSize < _rabinPolynomialMaxBlockSize)
                {
                    _rabinPolynomialAverageBlockSize++;
                };
            }
            else
            {
                if (_rabinPolynomialAverageBlockSize > _rabinPolynomialMinBlockSize)
                {
                    _rabinPolynomialAverageBlockSize--;
                };
            };
        }

        /// <summary>
        /// Clears the init flag so the buffers and power table are rebuilt with the new base and
        /// sizes; the window size stays as it was.
        /// </summary>
        public bool Initialize_Rabin_Polynomial(ulong prime, uint maxSize, uint minSize, ulong averageBlockSize)
        {
            _rabinPolynomialPrime = prime;
            _rabinPolynomialMaxBlockSize = maxSize;
            _rabinPolynomialMinBlockSize = minSize;
            _rabinPolynomialAverageBlockSize = averageBlockSize;
            _rabinPolynomialAverageBlockMask = averageBlockSize - 1;
            _rabinPolyInitCompleted = false;
            return Initialize_Rabin_Polynomial_Defaults();
        }

        /// <summary>
        /// The callback is checked before anything is read. The same RabinPolynomial and block
        /// buffer are passed for every block, so the callback must consume Block[0..Length) before
        /// returning. An empty stream produces no callback.
        /// </summary>
        public RabBlockInfo Get_File_Rabin_Polys(Stream fileToRead, Action<RabinPolynomial> callback)
        {
            if (callback == null)
            {
                throw new Exception("No callback initialised");
            };
            Initialize_Rabin_Polynomial_Defaults();

            RabinPolynomial polyInfo = new RabinPolynomial
            {
                Block = _block,
            };

            // Circular buffer of the last window's bytes; it starts zeroed, so the early
            // subtractions remove nothing.
            byte[] currentWindowData = new byte[_rabinSlidingWindowSize]; // Will contain the current buffer (to fingerprint)
            int read;

            ulong curRollChecksum = 0; // Actual fingerprint value
            uint currentWindowPos = 0; // Actual sliding window position (will be reinit, so it loops contiunously)
            int currentBlockPos = 0; // Actual index in polyInfo->block structure

            // prime^window is the weight the oldest byte reaches after the multiply step; with a
            // window of 48 the index stays inside the 63-entry table.
            ulong firstByteModulus = _polynomialLookupBuf[_rabinSlidingWindowSize];
            // Will be used to make sliding (A calculation)

            while ((read = fileToRead.Read(_fileData, 0, RAB_FILE_READ_BUF_SIZE)) > 0)
            {
                for (var pos = 0; pos < read; pos++)
                {
                    byte newByte = _fileData[pos];
                    // Rolling update: raise every weight by one power, add the new byte, then
                    // remove the byte leaving the window. With prime 3 and window 2, bytes a,b
                    // give 3a+b; adding c gives 9a+3b+c, minus 9a, leaving 3b+c.
                    curRollChecksum *= _rabinPolynomialPrime;
                    curRollChecksum += newByte;
                    curRollChecksum -= currentWindowData[currentWindowPos]*firstByteModulus;

                    // Overwrites the slot whose byte was just subtracted, so it now holds the
                    // newest byte.
                    currentWindowData[currentWindowPos++] = newByte;
                    _block[currentBlockPos++] = newByte;

                    if (currentBlockPos == _rabinPolynomialMaxBlockSize ||
                        (currentBlockPos >= _rabinPolynomialMinBlockSize &&
                         (curRollChecksum & _rabinPolynomialAverageBlockMask) == _rabinPolynomialPrime))
                    {
                        polyInfo.Length = currentBlockPos;
                        callback(polyInfo);

                        // Only the block position resets; the checksum and window carry across the
                        // cut, so later cut points depend only on the last 48 bytes.
                        currentBlockPos = 0;
                    };

                    if (currentWindowPos == _rabinSlidingWindowSize)
                    {
                        currentWindowPos = 0;
                    };
                }
            };
            // Flushes the bytes left after the last cut as a final, possibly short, block.
            if (currentBlockPos > 0)
            {
                polyInfo.Length = currentBlockPos;
                callback(polyInfo);
            }
            return new RabBlockInfo
            {
                CurrentWindowData = currentWindowData,
                CurRollChecksum = curRollChecksum,
                Polynomial = polyInfo,
                WindowPos = currentWindowPos,
                TotalBytesRead = 0,
            };
        }
    }

    /// <summary>
    /// One block: Block is the shared buffer and Length the count of valid leading bytes.
    /// </summary>
    internal class RabinPolynomial
    {
        public int Length { get; set; }
        public byte[] Block { get; set; }
    }

    internal class RabBlockInfo
    {
        public RabBlockInfo()
        {
        }

        /// <summary>
        /// Starts with a zeroed window of the given size and a zero checksum.
        /// </summary>
        public RabBlockInfo(uint rabinSlidingWindowSize)
        {
            Polynomial = null;
            CurRollChecksum = 0;
            TotalBytesRead = 0;
            WindowPos = 0;
            CurrentWindowData = new byte[rabinSlidingWindowSize];
        }

        public long TotalBytesRead { get; set; }
        public uint WindowPos { get; set; }
        public byte[] CurrentWindowData { get; set; }
        public ulong CurRollChecksum { get; set; }
        public RabinPolynomial Polynomial { get; set; }
    }
}
