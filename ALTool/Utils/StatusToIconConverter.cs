/*
 * WPF converter that maps a nullable lock flag or a CommonState to a small status icon. The icons
 * come from embedded bitmaps and are cached as 13 by 13 BitmapSource objects.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace ALTool.Utils
{
    [ValueConversion( typeof ( bool? ), typeof ( System.Windows.Media.Imaging.BitmapSource ) )]
    [ValueConversion( typeof ( String ), typeof ( System.Windows.Media.Imaging.BitmapSource ) )]
    class StatusToIconConverter: IValueConverter
    {
        /// <summary>
        /// These are the cache keys. Each one maps to one embedded bitmap in GetSourceForKey.
        /// </summary>
        private enum ResourceKeys
        {
            Empty, Idr_User, Locked, Ok, Error
        }

        /// <summary>
        /// Static, so every converter instance shares the icons once they are loaded.
        /// </summary>
        static private Dictionary<ResourceKeys, System.Windows.Media.Imaging.BitmapSource> bitmapCache = new Dictionary<ResourceKeys, System.Windows.Media.Imaging.BitmapSource>();
        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            System.Windows.Media.Imaging.BitmapSource result = null;

            // Only false selects the user icon; true and null both select the locked icon.
            if ( value is bool? )
            {
                bool? val = ( bool? )value;
                result = ( val.HasValue && ( val.Value == false ) ) ?
                    GetSourceForKey(ResourceKeys.Idr_User) :
                    GetSourceForKey(ResourceKeys.Locked);

            }
            // Ok and Error get their own icons, and Warning gets the empty icon. Any other state,
            // or a value of any other type, returns null.
            if ( value is CommonState)
            {
                CommonState state = ( CommonState )value;
                if ( state.Equals( CommonState.Ok ) )
                    result = GetSourceForKey(ResourceKeys.Ok);
                if ( state.Equals( CommonState.Error ) )
                    result = GetSourceForKey(ResourceKeys.Error);
                if ( state.Equals( CommonState.Warning ) )
                    result = GetSourceForKey( ResourceKeys.Empty );
            }
            return result;

        }

        /// <summary>
        /// Conversion back is unsupported, so bindings that use this converter can only flow from
        /// source to target.
        /// </summary>
        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Each bitmap is converted the first time its key is asked for, and later calls return the
        /// cached object. The default branch falls back to the empty bitmap.
        /// </summary>
        static private System.Windows.Media.Imaging.BitmapSource GetSourceForKey ( ResourceKeys key )
        {
            
            if (!bitmapCache.ContainsKey(key))
            {
                System.Drawing.Bitmap bmp;
                switch ( key )
                {
                    case ResourceKeys.Empty: bmp = Properties.Resources.empty;
                        break;
                    case ResourceKeys.Error: bmp = Properties.Resources.error;
                        break;
                    case ResourceKeys.Idr_User: bmp = Properties.Resources.idr_user;
                        break;
                    case ResourceKeys.Locked: bmp = Properties.Resources.locked;
                        break;
                    case ResourceKeys.Ok: bmp = Properties.Resources.ok;
                        break;
                    default: bmp = Properties.Resources.empty;
                        break;
                }
                bitmapCache[key] = GetBitmapSource( bmp, 13, 13 );
            }
            return bitmapCache[key];
        }

        /// <summary>
        /// A width or height of 0 means the bitmap's own size. For example, a 16 by 16 bitmap with
        /// the defaults stays 16 by 16, while the cache always asks for 13 by 13. Int32Rect.Empty
        /// takes the whole source image.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapSource GetBitmapSource( System.Drawing.Bitmap picture
                                                                               , int               width   = 0
                                                                               , int               height  = 0
                                                                               )
        {
            if ( 0 == width )
                width = picture.Width;
            if ( 0 == height )
                height = picture.Height;
            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap
                ( picture.GetHbitmap()
                , IntPtr.Zero
                , System.Windows.Int32Rect.Empty
                , System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight( width, height )
                );

        }
    }
}
