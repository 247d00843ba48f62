/*
 * An overlay of action buttons for one gallery item, inflated from a layout whose button ids are
 * resolved in OnFinishInflate. InitView must then be called with the item; assigning it hides
 * either the local or the remote action group, depending on whether the item is a
 * LocalGalleryItem. InitView also sets the flag or share button state and adjusts the layout for
 * the app flavor. Most button taps pass the current item to the shared gallery view manager. The
 * public gallery share and remove buttons wait for a success callback and then swap which of the
 * two is visible. The back button removes the overlay, and its background absorbs touches.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using SelreBex.DrabetixNCAAFShared;

using SelreBex.ValdaLio.Gallery;
using Serilog;
using Android.Runtime;

namespace SelreBex.GarreRio {
    public class GalleryActionsView : RelativeLayout, View.IOnTouchListener {
        private static readonly string TAG = "GalleryActionsView";
        /// <summary>
        /// Holds the item view passed to InitView without keeping it alive.
        /// </summary>
        private WeakReference<GalleryItemView> WeakItemView;

        /// <summary>
        /// Backing field for Item. It holds a LocalGalleryItem, or an item that InitView treats as
        /// a RemoteGalleryItem.
        /// </summary>
        private object _Item;
        private Button LocalTryOnButton;
        private Button LocalNativeShareButton;
        private Button LocalDeleteButton;
        private Button PublicGalleryShareButton; // For Fan Gallery : Shares to Public Gallery
        private Button RemoteTryOnButton;
        private Button RemoteFlagButton;
        private Button PublicGalleryRemoveButton; // For Fan Gallery : Removes from Public Gallery
        private ImageView GallerySharePublicBackgroundImage;


        public GalleryActionsView (Context context) : base (context) {
            Initialize ();
        }

        public GalleryActionsView (Context context, Android.Util.IAttributeSet attrs) : base (context, attrs) {
            Initialize ();
        }

        public GalleryActionsView (Context context, Android.Util.IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle) {
            Initialize ();
        }

        private void Initialize () {
        }

        /// <summary>
        /// Runs once the layout's children exist, so FindViewById can resolve the buttons. The
        /// handlers read Item only when tapped, so they act on whatever InitView set last.
        /// </summary>
        protected override void OnFinishInflate () {
            base.OnFinishInflate ();
            // Setup Subview references
            LocalTryOnButton = FindViewById<Button> (Resource.Id.GalleryActions_LocalTryOn);
            LocalNativeShareButton = FindViewById<Button> (Resource.Id.GalleryActions_LocalNativeShare);
            LocalDeleteButton = FindViewById<Button> (Resource.Id.GalleryActions_LocalDelete);
            PublicGalleryShareButton = FindViewById<Button> (Resource.Id.GalleryActions_PublicGalleryShare);
            PublicGalleryRemoveButton = FindViewById<Button> (Resource.Id.GalleryActions_PublicGalleryRemove);
            RemoteTryOnButton = FindViewById<Button> (Resource.Id.GalleryActions_RemoteTryOn);
            RemoteFlagButton = FindViewById<Button> (Resource.Id.GalleryActions_RemoteFlag);
            GallerySharePublicBackgroundImage = FindViewById<ImageView> (Resource.Id.gallery_share_to_public_background_image);

            // Implemnent WireUp of subview buttons
            LocalTryOnButton.Click += (o, e) => {
                ApplicationManager.Instance.GalleryViewManager.OnLocalTryOnButtonTapped (Item);
            };

            LocalNativeShareButton.Click += (o, e) => {
                ApplicationManagerAndroid.Instance.GalleryViewManager.OnShareButtonTapped (null, Item);
            };

            LocalDeleteButton.Click += (o, e) => {
                ApplicationManager.Instance.GalleryViewManager.OnDeleteButtonTapped (Item);
            };

            PublicGalleryShareButton.Click += (o, e) => {
                OnPublicGalleryShareButtonClicked ();
            };

            PublicGalleryRemoveButton.Click += (o, e) => {
                OnPublicGalleryRemoveButtonClicked ();
            };

            RemoteTryOnButton.Click += (o, e) => {
                ApplicationManager.Instance.GalleryViewManager.OnRemoteTryOnButtonTapped (Item);
            };

            RemoteFlagButton.Click += (o, e) => {
                ApplicationManagerAndroid.Instance.GalleryViewManager.OnFlagButtonTapped (Item);
            };

            // The back button closes the overlay by removing it from its RelativeLayout parent.
            FindViewById (Resource.Id.gallery_action_back_button).Click += (sender, e) => {
                RemoveFromSuperview ();
            };

            // This class is the background's touch listener, so taps that miss the buttons are
            // consumed by OnTouch.
            FindViewById (Resource.Id.galler_action_background)
                .SetOnTouchListener (this);
        }

        /// <summary>
        /// Assigning Item first hides the action group that does not apply. For a remote item the
        /// user has already flagged, the flag button is shown pressed and made unclickable, so it
        /// cannot be flagged twice. For a local item, the share and remove buttons are set from
        /// IsPublished. UpdateAppSpecificView runs last and may hide both of those buttons again.
        /// </summary>
        public void InitView (bool isLocal, object galleryItem, GalleryItemView itemView) {
            Item = galleryItem;
            WeakItemView = new WeakReference<GalleryItemView> (itemView);
            if (!isLocal) {
                var item = Item as RemoteGalleryItem;
                if (ApplicationManager.Instance.GalleryManager.HasUserFlaggedRemoteGalleryItem (item)) {
                    RemoteFlagButton.Pressed = true;
                    RemoteFlagButton.Clickable = false;
                }
            } else {
                UpdateShareButton ();
            }
            UpdateAppSpecificView ();
        }

        /// <summary>
        /// Only an unpublished LocalGalleryItem is uploaded. On success the buttons are refreshed
        /// from the item's IsPublished; on failure only a log entry is written and the buttons stay
        /// as they are.
        /// </summary>
        void OnPublicGalleryShareButtonClicked () {
            var item = Item as LocalGalleryItem;
            if (item == null) {
                return;
            }

            if (!item.IsPublished) {
                ApplicationManager.Instance.GalleryViewManager.OnShareToPublicButtonTapped (item, success => {
                    if (success) {
                        Log.ForContext ("TAG", TAG).Information ("Successfully uploaded to fan gallery");
                        UpdateShareButton ();
                    } else {
                        Log.ForContext ("TAG", TAG).Information ("Failed to upload to fan gallery");
                    }
                });
            }
        }

        /// <summary>
        /// Mirrors the share handler: a published item is removed from the public gallery, and the
        /// buttons are refreshed only after a successful callback.
        /// </summary>
        void OnPublicGalleryRemoveButtonClicked () {
            var item = Item as LocalGalleryItem;
            if (item.IsPublished) {
                ApplicationManager.Instance.GalleryViewManager.OnRemoveFromPublicButtonTapped (item,
                    success => {
                        if (success) {
                            Log.ForContext ("TAG", TAG).Information ("Successfully removed from public gallery");
                            UpdateShareButton ();
                        }
                    });
            }
        }

        /// <summary>
        /// Exactly one of the two buttons is visible: remove when the item is published, share
        /// otherwise.
        /// </summary>
        void UpdateShareButton () {
            var item = Item as LocalGalleryItem;
            if (item.IsPublished) {
                PublicGalleryRemoveButton.Visibility = ViewStates.Visible;
                PublicGalleryShareButton.Visibility = ViewStates.Gone;
            } else {
                PublicGalleryRemoveButton.Visibility = ViewStates.Gone;
                PublicGalleryShareButton.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Hides only the remote group; the local group keeps the visibility the layout gives it.
        /// </summary>
        void UpdateViewForLocal () {
            var remoteActionsLayout = FindViewById (Resource.Id.gallery_action_remote_actions);
            remoteActionsLayout.Visibility = ViewStates.Gone;
        }

        void UpdateViewForRemote () {
            var localActionsLayout = FindViewById (Resource.Id.gallery_action_local_actions);
            localActionsLayout.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Only the DieHardFan flavor keeps the public gallery feature and sets its background
        /// image. Every other flavor hides that image and both public gallery buttons.
        /// </summary>
        private void UpdateAppSpecificView () {
            if (DrabetixNCAAFSharedConstants.Constants.AppFlavor == AppFlavor.DieHardFan) {
                GallerySharePublicBackgroundImage.SetImageResource (Resource.Drawable.gallery_share_public_background);
            } else {
                // Public Gallery :: Hide Share to Gallery Backgorund Image
                FindViewById<View> (Resource.Id.share_to_public_background_image).Visibility = ViewStates.Gone;
                PublicGalleryShareButton.Visibility = ViewStates.Gone;
                PublicGalleryRemoveButton.Visibility = ViewStates.Gone;
                // Reposition the remaining local action buttons
                var localButtonLayoutParams = LocalNativeShareButton.LayoutParameters as RelativeLayout.LayoutParams;
                localButtonLayoutParams.AddRule (LayoutRules.CenterVertical);
                LocalNativeShareButton.LayoutParameters = localButtonLayoutParams;

                localButtonLayoutParams = LocalTryOnButton.LayoutParameters as RelativeLayout.LayoutParams;
                localButtonLayoutParams.AddRule (LayoutRules.CenterVertical);
                localButtonLayoutParams.AddRule (LayoutRules.CenterHorizontal);
                LocalTryOnButton.LayoutParameters = localButtonLayoutParams;


                localButtonLayoutParams = LocalDeleteButton.LayoutParameters as RelativeLayout.LayoutParams;
                localButtonLayoutParams.AddRule (LayoutRules.CenterVertical);
                localButtonLayoutParams.AddRule (LayoutRules.AlignParentRight);
                LocalDeleteButton.LayoutParameters = localButtonLayoutParams;
            }
        }

        /// <summary>
        /// The overlay must be a direct child of a RelativeLayout for this cast and removal to
        /// work.
        /// </summary>
        public void RemoveFromSuperview () {
            (Parent as RelativeLayout).RemoveView (this);
        }

        /// <summary>
        /// Every touch reaching the background counts as handled, so views underneath the overlay
        /// never receive it.
        /// </summary>
        public bool OnTouch (View v, MotionEvent e) {
            // Return True to absorb touches
            return true;
        }

        /// <summary>
        /// True only for a LocalGalleryItem; null and every other type count as remote.
        /// </summary>
        bool IsLocal {
            get {
                return Item is ValdaLio.Gallery.LocalGalleryItem;
            }
        }

        /// <summary>
        /// Setting the item also hides the action group that does not apply to it, so this setter
        /// changes the view hierarchy, not just the field.
        /// </summary>
        object Item {
            get { return _Item; }
            set {
                _Item = value;
                if (IsLocal) {
                    UpdateViewForLocal ();
                } else {
                    UpdateViewForRemote ();
                }
            }
        }
    }
}
