using System;

namespace DRABETRO.UI.Controls
{
    /// <summary>
    /// Each Update adds to one running value until Reset, so byte, whole-buffer and partial-buffer
    /// calls can be mixed over one stream.
    /// </summary>
    public interface IChecksum
    {
		/// <returns>
		/// The result of computing the CRC.
		/// </returns>
		Int64 Value { get; }
		
		
		/// <summary>
		///   Resets the CRC32 for reuse, using the same polynomial.
		/// </summary>
		void Reset();

		
		/// <summary>
		///   Updates the CRC32 instance with one byte.
		/// </summary>
		/// 
		/// <param name="bval">the data by which to update the CRC32.</param>
		void Update(Int32 bval);

		
		
		/// <summary>
		///   Updates the CRC32 instance with the entire buffer.
		/// </summary>
		/// 
		/// <param name="buffer">the data by which to update the CRC32.</param>
		void Update(Byte[] buffer);

		
		/// <summary>
		///   Updates the CRC32 instance with a portion of the given buffer.
		/// </summary>
		/// 
		/// <param name="buf">the data by which to update the CRC32.</param>
		/// <param name="off">the offset at which to begin updating.</param>
		/// <param name="len">the number of bytes to use to update the CRC32.</param>
		void Update(Byte[] buf, Int32 off, Int32 len);
    }
}
