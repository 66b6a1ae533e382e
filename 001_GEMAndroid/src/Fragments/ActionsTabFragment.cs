/*
 * Shows the chat's attachment actions and turns each button tap into a request to another app or a
 * location message. Camera, gallery and file requests are started on the hosting ChatActivity, not
 * on the fragment, so the results reach that activity's result handling under CameraImageId,
 * PickImageId or FileId. The location tap reads the current fix, asks for an optional description
 * in a dialog and sends the message at once through the activity's one-to-one or group send path.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.Locations;
using Android.App;
using Gem.SQLite.BL;
using static Gem.SQLite.BL.Enums;
using Java.IO;
using Android.Net;

namespace Gem.Droid
{
    public class ActionsTabFragment : BaseFragment
    {
        /// <summary>
        /// Kept as fields and replaced on each location tap, so only the last dialog stays
        /// referenced.
        /// </summary>
        private AlertDialog.Builder builder;
        private AlertDialog alert;

        /// <summary>
        /// The host activity cast to ChatActivity; null when the fragment is detached or hosted by
        /// another activity type.
        /// </summary>
        public ChatActivity Instance
        {
            get { return Activity as ChatActivity; }
        }

        /// <summary>
        /// Android recreates fragments through a parameterless constructor.
        /// </summary>
        public ActionsTabFragment() {
           
        }

        public static ActionsTabFragment NewInstance()
        {
            return new ActionsTabFragment();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.A_ActionsTabFragment, container, false);

            var btnCamera = view.FindViewById<TextView>(Resource.Id.btnCamera);
            var btnPhoto = view.FindViewById<TextView>(Resource.Id.btnPhoto);
            var btnFile = view.FindViewById<TextView>(Resource.Id.btnFile);
            var btnLocation = view.FindViewById<TextView>(Resource.Id.btnLocation);
            btnCamera.Click += (sender, e) =>
                {
					// Standard camera intent; the "output" extra tells the camera app to write the
					// full-size photo to the given file rather than return a thumbnail.
					Intent myIntent = new Intent("android.media.action.IMAGE_CAPTURE");
					// The file is kept on ChatActivity.App so the result handler can find the
					// photo after the camera returns; the Guid gives each capture its own name,
					// such as myPhoto_<guid>.jpg, so earlier photos are not overwritten.
					ChatActivity.App._file = new Java.IO.File(ChatActivity.App._dir, string.Format("myPhoto_{0}.jpg", Guid.NewGuid()));
					myIntent.PutExtra("output", Android.Net.Uri.FromFile(ChatActivity.App._file));
					Instance.StartActivityForResult(myIntent, ChatActivity.CameraImageId);
                };
            btnPhoto.Click += (sender, e) =>
                {
                    var intent = new Intent();
                    intent.SetType("image/*");
                    intent.SetAction(Intent.ActionGetContent);
                    Instance.StartActivityForResult(
                        Intent.CreateChooser(intent, Resources.GetString(Resource.String.select_picture)),
                        ChatActivity.PickImageId);
                };
            btnFile.Click += (sender, e) =>
                {
                    // Any MIME type is accepted, limited to openable sources so the returned Uri
                    // can be read as a stream.
                    var intent = new Intent(Intent.ActionGetContent);
                    intent.SetType("*/*");
                    intent.AddCategory(Intent.CategoryOpenable);
                    try
                    {
                        intent.PutExtra("return-data", true);
                        Instance.StartActivityForResult(Intent.CreateChooser(intent, "Select a File to Upload"), ChatActivity.FileId);
                    }
                    catch (Exception)
                    {

                    }
                };
            btnLocation.Click += (sender, e) =>
                {
                    // The location is read once per tap; a null fix shows a toast and opens no
                    // dialog.
                    var gpsUtil = new GpsUtils(Activity);
                    var currentLocation = gpsUtil.location;
                    if (currentLocation != null)
                    {
                        builder = new AlertDialog.Builder(Instance, Resource.Style.Theme_Dialog_Translucent);
                        View viewInflated = LayoutInflater.From(Instance).Inflate(Resource.Layout.A_LocationDialog, null);
                        builder.SetView(viewInflated);
                        builder.SetTitle(Resources.GetString(Resource.String.location));
                        var locationText = viewInflated.FindViewById<EditText>(Resource.Id.locationText);
                        // The description field starts with a localized example and the second
                        // label is hidden, so the user edits a single text.
                        locationText.Text = Resources.GetString(Resource.String.location_example);
                        var descLocLabel = viewInflated.FindViewById<TextView>(Resource.Id.descLocLabel);
                        descLocLabel.Visibility = ViewStates.Gone;
                        // Send with description: Par1 carries the sender's nickname and the
                        // description joined by a colon, or only the description when the user's
                        // own profile is not loaded.
                        builder.SetPositiveButton(Resources.GetString(Resource.String.send), (s, ee) =>
                            {
                                // Doubles are formatted with the current culture, so in a
                                // comma-decimal locale 45.5 and 9.2 become "45,5;9,2"; replacing
                                // commas gives "45.5;9.2", and the semicolon keeps the two numbers
                                // apart.
                                var message = new MessageClass
                                {
                                    Type = MessageType.Location,
                                    Body = (currentLocation.Latitude + ";" + currentLocation.Longitude).Replace(',', '.'),
                                    Par1 = Instance.userMine != null ? Instance.userMine.Nickname + ":" + locationText.Text : locationText.Text
                                };

                                if (message != null)
                                {
                                    // The chat type decides whether the one-to-one or the group
                                    // send path is used.
                                    if (Instance.ChatType == ChatType.Chat)
                                    {
                                        Instance.SendMessage(message);
                                    }
                                    else
                                    {
                                        Instance.SendGroupMessage(message);
                                    }
                                    // After sending, the list scrolls so the new message is
                                    // visible and the actions panel closes.
                                    Instance.ScrollMyListViewToBottom();
                                    Instance.ActionsTabVisibility(false);
                                }
                            });
                        // Send without description: same coordinates, empty Par1.
                        builder.SetNegativeButton(Resources.GetString(Resource.String.just_send_location), (s, ee) =>
                            {
                                var message = new MessageClass
                                {
                                    Type = MessageType.Location,
                                    Body = (currentLocation.Latitude + ";" + currentLocation.Longitude).Replace(',', '.'),
                                    Par1 = string.Empty
                                };

                                if (message != null)
                                {
                                    if (Instance.ChatType == ChatType.Chat)
                                    {
                                        Instance.SendMessage(message);
                                    }
                                    else
                                    {
                                        Instance.SendGroupMessage(message);
                                    }
                                    Instance.ScrollMyListViewToBottom();
                                    Instance.ActionsTabVisibility(false);
                                }
                            });
                        alert = builder.Create();
                        alert.Show();
                        SetRedLineAlertDialog(alert);
                    }
                    else
                    {
                        Toast.MakeText(Activity, Resource.String.error_no_location, ToastLength.Short).Show();
                    }
                };
            return view;
        }
    }
}
