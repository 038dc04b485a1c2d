/*
 * Subscribes to a parameter list assigned from outside through SubscriptionParameters, rather than
 * one gathered from tagged controls. StartSubscription sends that list over the selected transport
 * only while the page is the active view, and stops the subscription when the transport reports
 * failure.
 */
using Calvoro.CB.SDT.Utils;
using GlobalCommunication;

namespace Calvoro.CB.SDT.GUI.BaseTabPage
{
    public class DataTabPage : BaseTabPage
    {
        private string[] subscriptionParameters;

        private System.ComponentModel.IContainer components;
        private ToolTip toolTipGlobal;

        public string[] SubscriptionParameters { get => subscriptionParameters; set => subscriptionParameters = value; }

        public DataTabPage()
        {
            InitializeComponent();
        }


        /// <summary>
        /// The null check comes before logging because the log line reads Length. Nothing happens
        /// unless this page is the active view.
        /// </summary>
        protected override void StartSubscription(object sender, EventArgs e)
        {
            if (SubscriptionParameters == null) { return; }
            SDTLoggerBase.Debug($"Context StartSubscribtionNonInvasive paramlength={SubscriptionParameters.Length}");
            if (ActiveView)
            {
                base.StartSubscription(sender, e);
                // The base step runs before this guard, so it still runs for an empty list or a
                // missing mode.
                if (!SubscriptionMode.HasValue || ParameterDataType == DataType.Reserved || SubscriptionParameters == null || SubscriptionParameters.Length == 0)
                {
                    return;
                }
                ParameterResult result = ParameterResult.NoCommunicationInterface;
                switch (CommunicationType)
                {
                    case CommunicationTypeEnum.USB:
                        result = Calvoro.CBIB.Public.CalvoroAsyncDataInterface.StartSubscribtion(SubscriptionMode.Value, ParameterDataType, SubscriptionParameters);
                        break;
                    case CommunicationTypeEnum.LCI:
                        result = LCICommunicationInterface.LCIConnectionInterface.StartSubscribtion(SubscriptionMode.Value, ParameterDataType, SubscriptionParameters);
                        break;
                    case CommunicationTypeEnum.BLE:
                        result = LCICommunicationInterface.BLEConnectionInterface.StartSubscribtion(SubscriptionMode.Value, ParameterDataType, SubscriptionParameters);
                        break;
                    case CommunicationTypeEnum.RemoteAccess:
                        RemoteAcceessCommunication.RemoteAccessInterface.StartSubscribtion(SubscriptionMode.Value, ParameterDataType, SubscriptionParameters);
                        // The remote access call's return value is not read, and the result is set
                        // to Success, so that branch never leads to StopSubscribtion.
                        result = ParameterResult.Success;
                        break;
                    default:
                        break;
                }

                // Unlisted transports keep NoCommunicationInterface and therefore stop the
                // subscription.
                if (result != ParameterResult.Success)
                {
                    StopSubscribtion();
                }
            }
        }

        #region IDisposable Support

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Disposing Support

        /// <summary>
        /// Designer setup: creates the tooltip under the container and sets a default size of
        /// 1910×830.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            toolTipGlobal = new ToolTip(components);
            SuspendLayout();
            // 
            // DataTabPage
            // 
            Name = "DataTabPage";
            Size = new System.Drawing.Size(1910, 830);
            ResumeLayout(false);

        }
    }
}
