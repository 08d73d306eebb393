namespace SylaRa.Core.Helper
{
    /// <summary>
    /// Big memory leak class.
    /// </summary>
    internal class BigLeak
    {
        /// <summary>
        /// The big memory
        /// </summary>
        readonly char[] _bigMemory;

        /// <summary>
        /// Initializes a new instance of the <see cref="BigLeak"/> class.
        /// </summary>
        public BigLeak()
        {
            // 512000 chars at two bytes each come to 1,024,000 bytes, held for as long as the
            // object lives.
            _bigMemory = new char[512000];

            // very very ugly but effective because it will initialize the whole memory
            for (int i = 0; i < _bigMemory.Length; i++)
            {
                _bigMemory[i] = 'A';
            }
        }
    }
}
