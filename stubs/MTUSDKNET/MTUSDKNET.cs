/*
 * Stand-in for the card reader SDK MTUSDKNET (DynaFlex readers). No such reader is here:
 * CoreAPI.getDeviceList finds none. The types below are those that the service names.
 */
using System.Collections.Generic;

namespace MTUSDKNET
{
    public enum ConnectionState { Unknown, Disconnected, Connecting, Connected, Disconnecting }
    public enum EventType { Unknown, TransactionStatus, DisplayMessage, InputRequest, AuthorizationRequest, TransactionResult, Receipt }
    /// <summary>
    /// Only GOODS is defined in this stub, and ResponseFormat below has only TLV; the SDK's
    /// enumerations carry further values, which code built against these stubs cannot name.
    /// </summary>
    public enum TransactionType : byte { GOODS = 0x00 }
    public enum StatusCode { Success, Failure, Unavailable }
    public enum PaymentMethod { MSR, Contact, Contactless, ManualEntry }

    public static class Constants
    {
        public enum ResponseFormat : byte { TLV = 0x00 }
    }

    public interface IData { byte[] ByteArray { get; } }
    public interface IResult { StatusCode Status { get; } }
    public interface IEventSubscriber { void OnEvent(EventType eventType, IData data); }
    public interface IDeviceControl { bool open(); bool close(); }

    public interface IConfigurationCallback
    {
        IResult OnCalculateMAC(byte macType, byte[] data);
        void OnProgress(int progress);
        void OnResult(StatusCode status, byte[] data);
    }

    public interface IDeviceConfiguration { int setConfigInfo(byte type, byte[] data, IConfigurationCallback callback); }

    public interface ITransaction
    {
        byte Timeout { get; set; }
        byte TransactionType { get; set; }
        List<PaymentMethod> PaymentMethods { get; set; }
        string Amount { get; set; }
        bool QuickChip { get; set; }
        bool EMVOnly { get; set; }
        byte EMVResponseFormat { get; set; }
        bool PreventMSRSignatureForCardWithICC { get; set; }
    }

    public interface IDevice
    {
        string Name { get; }
        ConnectionState getConnectionState();
        IDeviceControl getDeviceControl();
        IDeviceConfiguration getDeviceConfiguration();
        bool subscribeAll(IEventSubscriber subscriber);
        bool unsubscribeAll(IEventSubscriber subscriber);
        bool startTransaction(ITransaction transaction);
        bool cancelTransaction();
    }

    public class Result : IResult
    {
        public Result(StatusCode status) { Status = status; }
        public StatusCode Status { get; }
    }

    public class Transaction : ITransaction
    {
        public byte Timeout { get; set; }
        public byte TransactionType { get; set; }
        public List<PaymentMethod> PaymentMethods { get; set; }
        public string Amount { get; set; }
        public bool QuickChip { get; set; }
        public bool EMVOnly { get; set; }
        public byte EMVResponseFormat { get; set; }
        public bool PreventMSRSignatureForCardWithICC { get; set; }
    }

    public static class TransactionBuilder
    {
        public static List<PaymentMethod> GetPaymentMethods(bool msr, bool contact, bool contactless, bool manualEntry)
        {
            var methods = new List<PaymentMethod>();
            if (msr) methods.Add(PaymentMethod.MSR);
            if (contact) methods.Add(PaymentMethod.Contact);
            if (contactless) methods.Add(PaymentMethod.Contactless);
            if (manualEntry) methods.Add(PaymentMethod.ManualEntry);
            return methods;
        }
    }

    public static class CoreAPI
    {
        public static List<IDevice> getDeviceList() { return new List<IDevice>(); }
    }
}
