/*
 * Renders result cards as images, hands images and text to the Android share chooser, and resizes
 * or relocates image files. The two card methods decode a background drawable into a mutable
 * bitmap and draw icons and centred text at coordinates for a 500-pixel-wide layout. They save the
 * bitmap as a PNG in the app's external Pictures folder and pass that path to SharePhoto, which
 * exposes it through a FileProvider content URI. All ResizeImage overloads end in the
 * byte-array/width/height version, which picks a power-of-two sample size and re-encodes as JPEG.
 * CopyImgToVvmDirectory copies a matching file from a public Pictures/VesselViewMobile folder,
 * asking for storage permission first.
 */
using System;
using System.IO;
using PdfSharpCore.Pdf;
using Xamarin.Forms;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.OS;
using VesselViewMobile.Shared.Media;
using Android.Graphics.Drawables;
using Plugin.Media.Abstractions;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Rg.Plugins.Popup.Services;
using VesselViewMobile.UI.Controls.Popups;
using Java.IO;
using Android.Text;
using System.Linq;
using System.Collections.Generic;
using VesselViewMobile.Core.DeviceInfo;
using Android.Media;
using VesselViewMobile.Core.Media;
using VesselViewMobile.Globalization.Resx;

[assembly: Xamarin.Forms.Dependency(typeof(VesselViewMobile.Droid.Media.Share_Android))]

namespace VesselViewMobile.Droid.Media
{
    public class Share_Android : IShareable
    {
        #region Performance Image

        /// <summary>
        /// Draws a holeshot card: check icon, heading, "0-" plus speed, unit, the time followed by
        /// " sec", the date and the notes. It then saves the card and shares it with empty share
        /// text.
        /// </summary>
        public void SharePerformanceImage(string speed, string time, string date, string notes, string speedUnitText)
        {
            #region Android implementation
            // The "u" format writes the local DateTime.Now as yyyy-MM-dd HH:mm:ssZ, so names
            // resolve only to the second. Two cards made within the same second get the same path,
            // and FileMode.Create below overwrites the first.
            string fileName = string.Format("{0:u}", DateTime.Now) + ".png";
            // Uses the app-specific external Pictures directory, which the app can write to
            // without a storage permission.
            string filePath = Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures).AbsolutePath + Java.IO.File.Separator + fileName;

            // InMutable is needed because a Canvas can only draw into a mutable bitmap.
            // InScaled=false keeps the drawable at its stored pixel size instead of scaling it by
            // screen density, so the fixed coordinates below land in the same places on every
            // device.
            Bitmap image = BitmapFactory.DecodeResource(Forms.Context.Resources, Resource.Drawable.backgroundTimer, new BitmapFactory.Options()
            {
                InMutable = true,
                InScaled = false,
                InPreferredConfig = Bitmap.Config.Argb8888,
            });

            // The try/finally disposes the background bitmap even if drawing or saving throws. The
            // exception still propagates, and SharePhoto is not reached.
            try
            {
                image.HasAlpha = true;

                Canvas canvas = new Canvas(image);

                Bitmap iconImage = BitmapFactory.DecodeResource(Forms.Context.Resources, Resource.Drawable.ic_check_circle_inverted, new BitmapFactory.Options()
                {
                    InMutable = true,
                    InScaled = false,
                    InPreferredConfig = Bitmap.Config.Argb8888,
                });

                iconImage.HasAlpha = true;

                // Both paints start white, 40 px and centred. Their TextSize and TextAlign are
                // changed line by line below, so each DrawText depends on the values set just
                // before it.
                Android.Text.TextPaint paintLightOswald = new Android.Text.TextPaint(PaintFlags.AntiAlias)
                {
                    Color = Android.Graphics.Color.White,
                    TextSize = 40,
                    TextAlign = Paint.Align.Center
                };
                paintLightOswald.SetTypeface(Typeface.CreateFromAsset(Forms.Context.Assets, "fonts/Oswald.ttf"));
                // PorterDuff Src makes text pixels, alpha included, replace what is under them
                // instead of blending with it.
                paintLightOswald.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.Src));

                Android.Text.TextPaint paintBoldOswald = new Android.Text.TextPaint(PaintFlags.AntiAlias)
                {
                    Color = Android.Graphics.Color.White,
                    TextSize = 40,
                    TextAlign = Paint.Align.Center
                };
                paintBoldOswald.SetTypeface(Typeface.CreateFromAsset(Forms.Context.Assets, "fonts/Oswald-Bold.ttf"));
                paintBoldOswald.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.Src));

                canvas.DrawBitmap(image, 0, 0, paintLightOswald);

                // x, y - based off of 500x745 canvas
                // When share secreen is expanded, Holshot is drawn outside of canvas size
                canvas.DrawBitmap(iconImage, 140, 120, new Paint(PaintFlags.AntiAlias));
                // An x of 250 is half the 500 px layout width, so centre-aligned lines are centred
                // horizontally. The y values are text baselines.
                canvas.DrawText(AppResources.Holeshot, 250, 320, paintBoldOswald);

                paintBoldOswald.TextSize = 65;
                // The speed is prefixed with "0-": for example, "30" is drawn as "0-30".
                canvas.DrawText("0-" + speed, 250, 385, paintBoldOswald);

                paintLightOswald.TextSize = 40;
                canvas.DrawText(speedUnitText, 250, 430, paintLightOswald);

                paintBoldOswald.TextSize = 125;

                // Measures the time at 125 px bold and " sec" at 40 px light, the same sizes used
                // to draw them.
                float boldTextLength = paintBoldOswald.MeasureText(time);
                float lightTextLength = paintLightOswald.MeasureText(" sec");

                // Align bold text to the right and light text to the left
                float totalTextLength = boldTextLength + lightTextLength;
                // Example: a time 200 px wide and " sec" 60 px wide give a total of 260, a margin
                // of (500-260)/2 = 120 and xPos 320. The time then spans 120–320 and " sec" spans
                // 320–380, centring the pair on 250.
                float margin = (500 - totalTextLength) / 2;
                float xPos = margin + boldTextLength;

                // Right alignment makes xPos the end of the time text. Alignment is reset to
                // Center afterwards so later lines still centre.
                paintBoldOswald.TextAlign = Paint.Align.Right;
                canvas.DrawText(time, xPos, 575, paintBoldOswald);
                paintBoldOswald.TextAlign = Paint.Align.Center;

                paintLightOswald.TextAlign = Paint.Align.Left;
                canvas.DrawText(" sec", xPos, 575, paintLightOswald);
                paintLightOswald.TextAlign = Paint.Align.Center;

                // Set share text outside of canvas object
                paintLightOswald.TextSize = 20;
                // The date is drawn at the 20 px size set just above.
                canvas.DrawText(date, 250, 610, paintLightOswald);
                
                // Null notes become an empty string, so MeasureText and DrawText always get a
                // string.
                notes = notes ?? string.Empty;
                // Notes wider than the 500 px layout are wrapped by a 500 px wide StaticLayout
                // with a line-spacing multiplier of 1 and no extra spacing. Save and Restore undo
                // the Translate that moves the layout's top-left corner to (250, 635). Shorter
                // notes are drawn on one line with 635 as the baseline.
                if(paintLightOswald.MeasureText(notes) > 500)
                {
                    canvas.Save();
                    StaticLayout textLayout = new StaticLayout(notes, paintLightOswald, 500, Android.Text.Layout.Alignment.AlignNormal, 1, 0, false);
                    canvas.Translate(250, 635);
                    textLayout.Draw(canvas);
                    canvas.Restore();
                }
                else
                    canvas.DrawText(notes, 250, 635, paintLightOswald);

                // The PNG is fully written and the stream closed before SharePhoto runs, so the
                // receiving app reads a complete file.
                using (FileStream stream = new FileStream(filePath, FileMode.Create))
                {
                    image.Compress(Bitmap.CompressFormat.Png, 90, stream);
                    stream.Flush();
                    stream.Close();
                }
            }
            finally
            {
                image.Dispose();
            }

            // Reached only when drawing and saving succeed, since an exception leaves through the
            // finally block.
            SharePhoto(string.Empty, filePath);
            #endregion
        }

        #endregion

        #region Speed Image

        /// <summary>
        /// Draws a peak-speed card: a scaled speedometer with a needle turned by speed, a heading,
        /// the speed and unit, an optional RPM line, the date and the notes. It saves and shares
        /// the card like SharePerformanceImage, but forwards shareText to SharePhoto.
        /// </summary>
        public void ShareSpeedImage(string shareText, string speed, string rpm, string date, string notes, string speedUnitText)
        {
            #region Android implementation
            string fileName = string.Format("{0:u}", DateTime.Now) + ".png";
            string filePath = Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures).AbsolutePath + Java.IO.File.Separator + fileName;

            Bitmap image = BitmapFactory.DecodeResource(Forms.Context.Resources, Resource.Drawable.backgroundTimer, new BitmapFactory.Options()
            {
                InMutable = true,
                InScaled = false,
                InPreferredConfig = Bitmap.Config.Argb8888,
            });

            try
            {
                image.HasAlpha = true;

                Canvas canvas = new Canvas(image);

                // The speedometer face and needle are decoded with the same options as the
                // background. Both are placed through matrices below rather than at fixed offsets.
                Bitmap img = BitmapFactory.DecodeResource(Forms.Context.Resources, Resource.Drawable.img_speedometer, new BitmapFactory.Options()
                {
                    InMutable = true,
                    InScaled = false,
                    InPreferredConfig = Bitmap.Config.Argb8888,
                });
                img.HasAlpha = true;

                Bitmap arrowImage = BitmapFactory.DecodeResource(Forms.Context.Resources, Resource.Drawable.img_needel, new BitmapFactory.Options()
                {
                    InMutable = true,
                    InScaled = false,
                    InPreferredConfig = Bitmap.Config.Argb8888,
                });
                arrowImage.HasAlpha = true;

                Android.Text.TextPaint paintLightOswald = new Android.Text.TextPaint(PaintFlags.AntiAlias)
                {
                    Color = Android.Graphics.Color.White,
                    TextSize = 40,
                    TextAlign = Paint.Align.Center
                };
                paintLightOswald.SetTypeface(Typeface.CreateFromAsset(Forms.Context.Assets, "fonts/Oswald.ttf"));
                paintLightOswald.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.Src));

                Android.Text.TextPaint paintBoldOswald = new Android.Text.TextPaint(PaintFlags.AntiAlias)
                {
                    Color = Android.Graphics.Color.White,
                    TextSize = 40,
                    TextAlign = Paint.Align.Center
                };
                paintBoldOswald.SetTypeface(Typeface.CreateFromAsset(Forms.Context.Assets, "fonts/Oswald-Bold.ttf"));
                paintBoldOswald.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.Src));

                canvas.DrawBitmap(image, 0, 0, paintLightOswald);

                // Speedometer Image
                Matrix speedMatrix = new Matrix();
                // Matrix order matters here. The bitmap is first moved by (400, 275) and then
                // scaled by 0.4373178 about the origin, so it lands at about (175, 120) at
                // 0.4373178 times its pixel size.
                speedMatrix.SetTranslate(400, 275);
                speedMatrix.PostScale(0.4373178f, 0.4373178f);

                // SpeedoMetor arrow
                Matrix speedArrowMatrix = new Matrix();
                speedArrowMatrix.SetTranslate(400, 275);
                // The needle gets the same translate and scale, but is rotated in between about
                // (571, 446) in the translated, unscaled space, so after scaling it pivots with
                // the dial. The angle is speed * 4.3333335 - 130 degrees: speed 0 gives -130, 30
                // gives 0 and 60 gives 130. float.Parse uses the current culture, so a speed that
                // cannot be parsed there throws FormatException, and nothing is saved or shared.
                speedArrowMatrix.PostRotate((float.Parse(speed) * 4.3333335f) - 130, 571, 446);
                speedArrowMatrix.PostScale(0.4373178f, 0.4373178f);

                // The face is drawn before the needle so the needle stays on top.
                canvas.DrawBitmap(img, speedMatrix, new Paint(PaintFlags.AntiAlias));
                canvas.DrawBitmap(arrowImage, speedArrowMatrix, new Paint(PaintFlags.AntiAlias));

                canvas.DrawText(AppResources.PeakSpeed, 250, 305, paintBoldOswald);

                // Peak Speed
                paintBoldOswald.TextSize = 125;
                // The speed is drawn centred at 125 px, with its unit below it at 40 px.
                canvas.DrawText(speed, 250, 430, paintBoldOswald);

                // Unit Type (mph or kph)
                paintLightOswald.TextSize = 40;
                canvas.DrawText(speedUnitText, 250, 480, paintLightOswald);

                paintBoldOswald.TextSize = 65;

                // The RPM line is skipped only when rpm is exactly the string "0". Any other text,
                // including "" or "0.0", is drawn.
                if (rpm != "0")
                {
                    // Uses the same right/left split as the time line in SharePerformanceImage:
                    // the value in 65 px bold and " RPM" at 40 px light, with the pair centred on
                    // x=250.
                    float boldTextLength = paintBoldOswald.MeasureText(rpm);
                    float lightTextLength = paintLightOswald.MeasureText(" RPM");

                    // Align bold text to the right and light text to the left
                    float totalTextLength = boldTextLength + lightTextLength;
                    float margin = (500 - totalTextLength) / 2;
                    float xPos = margin + boldTextLength;

                    paintBoldOswald.TextAlign = Paint.Align.Right;
                    canvas.DrawText(rpm, xPos, 545, paintBoldOswald);
                    paintBoldOswald.TextAlign = Paint.Align.Center;

                    paintLightOswald.TextAlign = Paint.Align.Left;
                    canvas.DrawText(" RPM", xPos, 545, paintLightOswald);
                    paintLightOswald.TextAlign = Paint.Align.Center;
                }

                // Set share text outside of canvas object
                paintLightOswald.TextSize = 20;
                // Date and notes follow the holeshot card's rules, 30 px higher (baselines 580 and
                // 605 instead of 610 and 635).
                canvas.DrawText(date, 250, 580, paintLightOswald);
                
                notes = notes ?? string.Empty;
                if (paintLightOswald.MeasureText(notes) > 500)
                {
                    canvas.Save();
                    StaticLayout textLayout = new StaticLayout(notes, paintLightOswald, 500, Android.Text.Layout.Alignment.AlignNormal, 1, 0, false);
                    canvas.Translate(250, 605);
                    textLayout.Draw(canvas);
                    canvas.Restore();
                }
                else
                    canvas.DrawText(notes, 250, 605, paintLightOswald);

                using (FileStream stream = new FileStream(filePath, FileMode.Create))
                {
                    image.Compress(Bitmap.CompressFormat.Png, 90, stream);
                    stream.Flush();
                    stream.Close();
                }
            }
            finally
            {
                image.Dispose();
            }

            // Unlike the holeshot card, this passes the caller's shareText along with the image.
            SharePhoto(shareText, filePath);
            #endregion
        }

        #endregion

        #region Sharing

        /// <summary>
        /// Sends plain text through an ACTION_SEND chooser titled with the localised ChooseAnApp
        /// string. No file or URI permission is involved.
        /// </summary>
        public void ShareText(string text)
        {
            var intent = new Intent(Intent.ActionSend);

            intent.SetType("text/plain");
            intent.PutExtra(Intent.ExtraText, text);

            Forms.Context.StartActivity(Intent.CreateChooser(intent, AppResources.ChooseAnApp));
        }

        public void SharePhoto(string text, string imagePath)
        {
            var intent = new Intent(Intent.ActionSend);

            intent.SetType("text/plain");
            intent.PutExtra(Intent.ExtraText, text);

            intent.SetType("image/*");
            // Lets the chosen app open the content URI below without having access to the file
            // itself.
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);

            Java.IO.File file = new Java.IO.File(imagePath);
            Android.Net.Uri share = AndroidX.Core.Content.FileProvider.GetUriForFile(Forms.Context, "com.fenvolix.VesselViewMobile.fileprovider", file);
            intent.PutExtra(Intent.ExtraStream, share);

            Forms.Context.StartActivity(Intent.CreateChooser(intent, AppResources.ChooseAnApp));
        }
        #endregion

        #region Pick Medida
        /// <summary>
        /// Opens a chooser for any image content. The cast requires Forms.Context to be an
        /// Activity. The picked image is not returned here; it arrives in that activity's
        /// OnActivityResult with request code 1000.
        /// </summary>
        public void PickMedia()
        {
            var intent = new Intent();
            intent.SetType("image/*");
            intent.SetAction(Intent.ActionGetContent);
            ((global::Android.App.Activity)Forms.Context).StartActivityForResult(Intent.CreateChooser(intent, "Select Picture"), 1000);
        }
        #endregion
        #region Resizing
        /// <summary>
        /// Decodes twice. The first pass, with InJustDecodeBounds, reads only the width and height
        /// into options without allocating pixels. The second decodes at the sample size chosen
        /// from those dimensions. Sample sizes are powers of two, so a larger source keeps at least
        /// the requested size rather than hitting it exactly, and a smaller one is never enlarged.
        /// The result is always JPEG at quality 100, whatever the input format.
        /// </summary>
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            // Load the bitmap
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);

            options.InJustDecodeBounds = false; // Set bitmap options to scale the image decode target
            // Must come after the bounds-only decode, because CalculateInSampleSize reads OutWidth
            // and OutHeight from this same options object. The (int) casts drop any fraction of
            // the requested size.
            options.InSampleSize = CalculateInSampleSize(options, (int)width, (int)height);

            // Decode the byte array into a Bitmap
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);

            // Put the Bitmap into a ByteArray
            using (var ms = new MemoryStream())
            {
                originalImage.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Example: a 4000x3000 image with a 500x500 request halves to 2000x1500. The loop goes
        /// from 1 to 2 (2000 and 1500 are at least 500), then from 2 to 4 (1000 and 750 still are),
        /// then stops because 1500/4 = 375 &lt; 500. The image is therefore decoded at about
        /// 1000x750. An image no larger than the request in either dimension keeps a sample size of
        /// 1.
        /// </summary>
        public static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            // Raw height and width of image
            int height = options.OutHeight;
            int width = options.OutWidth;
            int inSampleSize = 1;

            if (height > reqHeight || width > reqWidth)
            {
                int halfHeight = height / 2;
                int halfWidth = width / 2;

                // Double inSampleSize while both halved dimensions stay at least as large
                // as the requested height and width.
                while (halfHeight / inSampleSize >= reqHeight && halfWidth / inSampleSize >= reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            return inSampleSize;
        }
        /// <summary>
        /// Reads the source dimensions with a bounds-only decode and multiplies both by percent,
        /// which acts as a fraction. For example, 0.5 on a 4000x3000 image requests 2000x1500.
        /// </summary>
        public byte[] ResizeImage(byte[] imageData, double percent)
        {
            float width, height;
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);
            width = options.OutWidth;
            height = options.OutHeight;
            return ResizeImage(imageData, width * (float)percent, height * (float)percent);
        }

        /// <summary>
        /// Both Stream overloads copy everything from the stream's current position into memory
        /// first, because decoding works on a full byte array. The caller still owns and disposes
        /// imageData.
        /// </summary>
        public byte[] ResizeImage(Stream imageData, double percent)
        {
            using (var albumArtBitmap = new MemoryStream())
            {
                imageData.CopyTo(albumArtBitmap);
                return ResizeImage(albumArtBitmap.ToArray(), percent);
            }
        }
        public byte[] ResizeImage(Stream imageData, float width, float height)
        {
            using (var albumArtBitmap = new MemoryStream())
            {
                imageData.CopyTo(albumArtBitmap);
                return ResizeImage(albumArtBitmap.ToArray(), width, height);
            }
        }
        /// <summary>
        /// Returns null when no file exists at path. Otherwise it opens the file read-only and
        /// closes it after resizing.
        /// </summary>
        public byte[] ResizeImage(string path, double percent)
        {
            if (!System.IO.File.Exists(path))
                return null;

            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                return ResizeImage(stream, percent);
            }
        }
        #endregion

        private IEnumerable<string> SplitToLines(string stringToSplit, int maximumLineLength)
        {
            var words = stringToSplit.Split(' ').Concat(new[] { "" });
            return
                words.Skip(1)
                    .Aggregate(
                        words.Take(1).ToList(),
                        (a, w) =>
                        {
                            var last = a.Last();

                            while (last.Length > maximumLineLength)
                            {
                                a[a.Count() - 1] = last.Substring(0, maximumLineLength);
                                last = last.Substring(maximumLineLength);
                                a.Add(last);
                            }

                            var test = last + " " + w;

                            if (test.Length > maximumLineLength)
                            {
                                a.Add(w);
                            }
                            else
                            {
                                a[a.Count() - 1] = test;
                            }

                            return a;
                        });
        }

        public void OpenInGallery(string imageURL)
        {
            var intent = new Intent();
            intent.AddFlags(ActivityFlags.NewTask);
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            intent.SetAction(Intent.ActionView);
            Android.Net.Uri uri = AndroidX.Core.Content.FileProvider.GetUriForFile(Forms.Context, "com.fenvolix.VesselViewMobile.fileprovider", new Java.IO.File(imageURL));
            intent.SetDataAndType(uri, "image/*");
            Forms.Context.StartActivity(intent);
        }

        /// <summary>
        /// Acts only when a file with the same name as path exists in the public
        /// Pictures/VesselViewMobile folder; otherwise it returns without doing anything.
        /// </summary>
        public async Task CopyImgToVvmDirectory(string path)
        {
            Plugin.Permissions.Abstractions.PermissionStatus photoStorageStatus;

            #region App Storage search
            string searchPath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).AbsolutePath + Java.IO.File.Separator + "VesselViewMobile" + Java.IO.File.Separator + System.IO.Path.GetFileName(path);

            if (System.IO.File.Exists(searchPath))
            {
                // For installs using an old build which saved files to Device/Pictures/VesselViewMobile/fileName
                // copies the file to the requested location
                string newPath = System.IO.Path.GetDirectoryName(path);
                // GetDirectoryName returns null for a root or empty path, and the null check keeps
                // that from reaching CreateDirectory. The target directory is created before the
                // permission check.
                if (newPath != null && !System.IO.Directory.Exists(newPath))
                    System.IO.Directory.CreateDirectory(newPath);

                try
                {
                    photoStorageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);

                    // Without a granted status, the method shows a popup and returns at once. The
                    // copy then happens, if at all, in the popup's callback after permission is
                    // requested, and that callback runs after this method has returned.
                    if (photoStorageStatus != PermissionStatus.Granted)
                    {
                        await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Photos,
                                                                    AppResources.RequestPhotoStoragePermission,
                                                                    AppResources.OK,
                                                                    async () =>
                                                                    {
                                                                        photoStorageStatus = (await CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Storage))[Plugin.Permissions.Abstractions.Permission.Storage];

                                                                        // An Unknown status leads to no copy and no second
                                                                        // popup. Any other non-granted status shows a popup
                                                                        // with a Settings button that opens the app's
                                                                        // settings page, and logs the denial.
                                                                        if (photoStorageStatus == PermissionStatus.Granted)
                                                                        {
                                                                            System.IO.File.Copy(searchPath, path);
                                                                        }
                                                                        else if (photoStorageStatus != PermissionStatus.Unknown)
                                                                        {
                                                                            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Photos,
                                                                               AppResources.PermissionDenied,
                                                                               AppResources.Settings,
                                                                                () =>
                                                                                {
                                                                                    CrossPermissions.Current.OpenAppSettings();
                                                                                },
                                                                                AppResources.OK,
                                                                                null),
                                                                            true);
                                                                            SystemLog.Instance.Info("PERMISSION DENIED! User has denied Photo/Storage permission. Share_Android.CopyImgToVvmDirectory");
                                                                        }
                                                                    }, false), true);
                        return;
                    }

                    // File.Copy does not overwrite, so if a file already exists at path it throws
                    // IOException, which is caught and logged below.
                    System.IO.File.Copy(searchPath, path);
                }
                catch (System.Exception ex)
                {
                    // Only the message is logged and nothing is rethrown, so the returned task
                    // completes normally.
                    SystemLog.Instance.Error("Share_Android.CopyImgToVvmDirectory Error: " + ex.Message);
                }
            }
            #endregion
        }
    }
}
