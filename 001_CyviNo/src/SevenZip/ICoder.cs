using System.IO;

namespace SevenZip
{
    /// <summary>
    /// The coder properties ID.
    /// </summary>
    public enum CoderPropID
    {
        /// <summary>
        /// Specifies default property.
        /// </summary>
        DefaultProp = 0,
        
        /// <summary>
        /// Specifies size of dictionary.
        /// </summary>
        DictionarySize,
        
        /// <summary>
        /// Specifies size of memory for PPM*.
        /// </summary>
        UsedMemorySize,
        
        /// <summary>
        /// Specifies order for PPM methods.
        /// </summary>
        Order,
        
        /// <summary>
        /// Specifies size of block.
        /// </summary>
        BlockSize,
        
        /// <summary>
        /// Specifies number of postion state bits.
        /// </summary>
        PosStateBits,
        
        /// <summary>
        /// Specifies number of literal context bits.
        /// </summary>
        LitContextBits,
        
        /// <summary>
        /// Specifies number of literal position bits.
        /// </summary>
        LitPosBits,
        
        /// <summary>
        /// Specifies number of fast bytes.
        /// </summary>
        NumFastBytes,
        
        /// <summary>
        /// Specifies match finder. BT2, BT4 or BT4B.
        /// </summary>
        MatchFinder,
        
        /// <summary>
        /// Specifies the number of match finder cyckes.
        /// </summary>
        MatchFinderCycles,
        
        /// <summary>
        /// Specifies number of passes.
        /// </summary>
        NumPasses,
        
        /// <summary>
        /// Specifies number of algorithm.
        /// </summary>
        Algorithm,
        
        /// <summary>
        /// Specifies the number of threads.
        /// </summary>
        NumThreads,
        
        /// <summary>
        /// Specifies the mode with end marker.
        /// </summary>
        EndMarker
    };

    /// <summary>
    /// Properties are passed as matching arrays, so propIDs[i] pairs with properties[i].
    /// </summary>
    public interface ISetCoderProperties
    {
        /// <summary>
        /// Both arrays must have the same length and the same order.
        /// </summary>
        void SetCoderProperties(CoderPropID[] propIDs, object[] properties);
    }

    public interface ISetDecoderProperties
    {
        /// <summary>
        /// Takes the raw property bytes that a matching encoder wrote.
        /// </summary>
        void SetDecoderProperties(byte[] properties);
    }

    public interface IWriteCoderProperties
    {
        /// <summary>
        /// Writes the encoder's properties so that a decoder can later read them back.
        /// </summary>
        void WriteCoderProperties(Stream outStream);
    }

    public interface ICodeProgress
    {
        /// <summary>
        /// Reports running totals of bytes read and bytes written, not the amount added since the
        /// last call.
        /// </summary>
        void SetProgress(long inSize, long outSize);
    }

    public interface ICoder
    {
        /// <summary>
        /// Sizes are stream lengths passed in by the caller.
        /// </summary>
        void Code(Stream inStream,
                  Stream outStream,
                  long inSize,
                  long outSize,
                  ICodeProgress progress);
    };
}
