namespace Landscape.Plugin
{
    using System;

    public delegate void PopupResponseEventHandler(object sender, PopupResponseEventArgs e);

    /// <summary>
    /// The answer given in the question popup of a tree node: true for OK, false for Cancel.
    /// </summary>
    public class PopupResponseEventArgs : EventArgs
    {
        private Boolean _Response;

        public PopupResponseEventArgs(Boolean response)
        {
            _Response = response;
        }

        public virtual Boolean Response
        {
            get
            {
                return _Response;
            }
        }
    }
}
