using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Landscape.Data.Helper
{
	/// <summary>
	/// Turns a value into the bytes that a binary column (pContent, oLogo, …) holds, and back.
	/// </summary>
	public static class Formatter<T>
	{
		/// <summary>
		/// T must be serializable for BinaryFormatter, or Serialize throws SerializationException.
		/// </summary>
		public static byte[] Serialize(T value)
		{
			using (var stream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(stream, value);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Bytes that hold another type make the cast throw InvalidCastException.
		/// </summary>
		public static T Deserialize(byte[] data)
		{
			using (var stream = new MemoryStream(data))
				return (T)new BinaryFormatter().Deserialize(stream);
		}
	}
}
