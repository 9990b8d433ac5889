/*
 * Configures the shared Android local notification service for this app. Notifications go to a
 * channel named "Logbook" with a fixed channel ID and show the vtslogo_icon drawable, and
 * MainActivity is named as the host activity.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using DALSAFEN.Mobile.InTheField.Droid;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.XamarinForms.Android.Services;
using Application = Android.App.Application;

namespace DALSAFEN.Mobile.InTheField.Droid.Services
{
    class AndroidInTheFieldLocalNotificationService : AndroidLocalNotificationService
    {
        public override string ChannelID => "DALSAFEN.Mobile.InTheField AndroidLocalNotificationService";
        public override string ChannelName => "Logbook";
        public override Icon NotificationIcon => Icon.CreateWithResource(Application.Context, Resource.Drawable.vtslogo_icon);
        public override Type ActivityHost => typeof(MainActivity);
    }
}
