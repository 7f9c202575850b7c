/*
 * Holds a template frame's top-left position, size, rotation angle and stacking order. The copy
 * constructor and CopyTo copy these four values and then let the base class copy its own state.
 */
using EPPlus.Util;
using System.Windows;

namespace EPPlus.Data
{
    public class TemplateCustomFrame : TemplateItemBase
    {
        public Point TopLeft { get; set; }
        public Size Size { get; set; }

        public double Angle { get; set; }

        /// <summary>
        /// フレームのサイズ： 30mm x 40mm
        /// </summary>
        public static readonly Size DEFAULT_FRAME_SIZE
            = ( new Size( ScreenUtil.MM2PX( 30 ), ScreenUtil.MM2PX( 40 ) ) );

        public int ZIndex { get; set; }
        public TemplateCustomFrame()
        {
        }

        /// <summary>
        /// The rectangle is split into size and corner. For example, Rect(10, 20, 100, 50) gives
        /// TopLeft (10, 20) and a 100 x 50 Size.
        /// </summary>
        public TemplateCustomFrame( Rect frameSize, double angle, int zIndex )
        {
            this.Size = new Size( frameSize.Width, frameSize.Height );
            this.TopLeft = new Point( frameSize.X, frameSize.Y );
            this.Angle = angle;
            this.ZIndex = zIndex;
        }

        public TemplateCustomFrame(TemplateCustomFrame c) : this()
        {
            // A null source leaves the frame with default values.
            if ( c == null ) return;
            c.CopyTo( this );
        }

        public override void CopyTo( TemplateItemBase item )
        {
            if (item == null) return;
            TemplateCustomFrame src = this;
            TemplateCustomFrame dst = (item as TemplateCustomFrame);
            dst.TopLeft = src.TopLeft;
            dst.Size = src.Size;
            dst.Angle = src.Angle;
            dst.ZIndex = src.ZIndex;

            // The base copy runs after this class's fields are set.
            base.CopyTo( dst );
        }
    }
}
