/*
 * Holds a serializable window placement: size, position and a maximized flag. Width, Height, Top
 * and Left ignore writes while the window is maximized or minimized, so the bounds they keep are
 * those of the restored window. WindowState is not a data member; it is derived from IsMaximized
 * on first read, and setting it keeps IsMaximized in step.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace LogUILibrary.Models
{
    [DataContract]
    public class DefaultWindowState
    {
        [DataMember]
        [DefaultValue(800)]
        public int Width
        {
            get
            {
                return _Width;
            }
            set
            {
                // The check reads the field, not WindowState, so until WindowState is first read
                // or set the field is Default and every write is kept; Height, Top and Left follow
                // the same rule.
                if (Width == value || _WindowState == WindowStateEx.Maximized || _WindowState == WindowStateEx.Minimized)
                    return;
                _Width = value;
            }
        }
        [DataMember]
        [DefaultValue(600)]
        public int Height
        {
            get
            {
                return _Height;
            }
            set
            {
                if (Height == value || _WindowState == WindowStateEx.Maximized || _WindowState == WindowStateEx.Minimized)
                    return;
                _Height = value;
            }
        }
        [DataMember]
        [DefaultValue(100)]
        public int Top
        {
            get
            {
                return _Top;
            }
            set
            {
                if (Top == value || _WindowState == WindowStateEx.Maximized || _WindowState == WindowStateEx.Minimized)
                    return;
                _Top = value;
            }
        }
        [DataMember]
        [DefaultValue(100)]
        public int Left
        {
            get
            {
                return _Left;
            }
            set
            {
                if (Left == value || _WindowState == WindowStateEx.Maximized || _WindowState == WindowStateEx.Minimized)
                    return;
                _Left = value;
            }
        }
        [DataMember]
        [DefaultValue(false)]
        public bool IsMaximized { get; set; }

        private int _Width;
        private int _Height;
        private int _Top;
        private int _Left;

        private WindowStateEx _WindowState;
        public WindowStateEx WindowState
        {
            get
            {
                // For example, if IsMaximized is true, the first read returns Maximized and caches
                // it; later changes to IsMaximized do not change the cached state.
                if (_WindowState == WindowStateEx.Default)
                    _WindowState = IsMaximized ? WindowStateEx.Maximized : WindowStateEx.Normal;
                return _WindowState;
            }
            set
            {
                if (_WindowState == value)
                    return;
                _WindowState = value;
                // Minimized leaves IsMaximized as it was, so the stored flag still tells whether
                // the window was maximized before it was minimized.
                if (_WindowState == WindowStateEx.Maximized)
                    IsMaximized = true;
                else if (_WindowState == WindowStateEx.Normal)
                    IsMaximized = false;
            }
        }
    }
}
