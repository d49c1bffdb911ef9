using ICSharpCode.SharpZipLib;
namespace DRABETRO.UI.Controls
{	
	/// <summary>
	/// BZip2 exception
	/// </summary>
	public class BZip2Exception : SharpZipBaseException
	{
        /// <summary>
        /// Initializes a new instance of the BZip2Exception class.
        /// </summary>
        public BZip2Exception()
        {
        }

        /// <summary>
        /// Initializes a new instance of the BZip2Exception class with a specified error message.
        /// </summary>
        public BZip2Exception(string message) : base(message)
        {
        }
	}

}
