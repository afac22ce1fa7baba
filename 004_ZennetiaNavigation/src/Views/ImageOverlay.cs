/*
 * An image that shows an overlay file from the auxiliary data folder, using a portrait or
 * landscape subfolder when rotation is on, and hides itself when tapped. It only changes
 * orientation when a caller invokes OrientationHandler or OnOrientationChange.
 */
using System;
using Zennetia.Navigation.Helpers;
using Xamarin.Forms;

namespace Zennetia.Navigation.Views {
    public class ImageOverlay : Image {
        private string _imgSource;
        private FileImageSource _fileSource;
        private bool _hasRotateImages;
        public EventHandler OrientationHandler;

        public ImageOverlay(string imgSource, bool hasRotateImages) {
            _hasRotateImages = hasRotateImages;
            _imgSource = imgSource;

            _fileSource = new FileImageSource();
            // Later orientation changes update this same source object in place, so Source never
            // needs to be set again.
            _fileSource.File = GetOrientationFile();
            Source = _fileSource;

            Aspect = Aspect.AspectFit;
            IsOpaque = false;

            GestureRecognizers.Add(new TapGestureRecognizer() {
                Command = OnTapCommand()
            });

            OrientationHandler = (obj, e) => {
                OnOrientationChange();
            };
        }

        /// <summary>
        /// Defaults to rotation-aware paths.
        /// </summary>
        public ImageOverlay(string imgSource) : this(imgSource, true) {

        }

        private void OnTap() {
            // Nothing in this class makes the overlay visible again.
            IsVisible = false;
            IsEnabled = false;
        }

        private Command OnTapCommand() {
            return new Command(() => { OnTap(); });
        }

        public void OnOrientationChange() {
            // A hidden overlay keeps its old file.
            if(IsVisible && _hasRotateImages) {
                _fileSource.File = GetOrientationFile();
            }
        }

        /// <summary>
        /// For example, "a.png" in portrait gives AuxillaryDataPath/overlay/portrait/a.png, and
        /// without rotation it gives AuxillaryDataPath/overlay/a.png.
        /// </summary>
        private string GetOrientationFile() {
            if(!_hasRotateImages)
                return System.IO.Path.Combine(Zennetia.Navigation.Platform.AuxillaryDataPath, "overlay", _imgSource);

            return UIHelper.IsPortrait
                 ? System.IO.Path.Combine(Zennetia.Navigation.Platform.AuxillaryDataPath, "overlay/portrait", _imgSource)
                 : System.IO.Path.Combine(Zennetia.Navigation.Platform.AuxillaryDataPath, "overlay/landscape", _imgSource);
        }
    }
}
