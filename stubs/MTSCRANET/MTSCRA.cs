/*
 * Stand-in for the card reader SDK MTSCRANET. It simulates one USB reader, "B441789" (swipe and
 * chip), that is listed, opened and closed through the SDK's events. A run drops its cards into
 * the folder that MTSCRA_DROP names (default: "reader" beside the program): a "*.swipe" file holds
 * lines TRACK1=, TRACK2= and KSN= (hex) and is read while the reader is open; a "*.arqc" file holds
 * the ARQC TLV bytes as hex and is read only during a transaction that startTransaction began and
 * cancelTransaction or the read itself ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace MTSCRANET
{
    public enum MTConnectionType { Unknown, USB, BLE, BLEEMV, Serial, Audio, Net }
    public enum MTConnectionState { Disconnected, Connecting, Error, Connected, Disconnecting }
    public enum MTCardDataState { MSR_Data_Ready, MSR_Data_Error, MSR_Data_BeingSent }

    public class MTDeviceInformation
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public override string ToString() { return Name; }
    }

    public interface IMTCardData
    {
        string getTrack1();
        string getTrack2();
        string getKSN();
    }

    internal class CardData : IMTCardData
    {
        internal Dictionary<string, string> fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private string get(string name) { string v; return fields.TryGetValue(name, out v) && v.Length > 0 ? v : null; }
        public string getTrack1() { return get("TRACK1"); }
        public string getTrack2() { return get("TRACK2"); }
        public string getKSN() { return get("KSN"); }
    }

    public class MTSCRA
    {
        public delegate void DeviceListHandler(object sender, MTConnectionType connectionType, List<MTDeviceInformation> deviceList);
        public delegate void DeviceConnectionStateHandler(object sender, MTConnectionState state);
        public delegate void CardDataStateHandler(object sender, MTCardDataState state);
        public delegate void DataReceivedHandler(object sender, IMTCardData cardData);
        public delegate void DeviceResponseHandler(object sender, string data);
        public delegate void DeviceExtendedResponseHandler(object sender, string data);
        public delegate void ARQCReceivedHandler(object sender, byte[] data);

        public event DeviceListHandler OnDeviceList;
        public event DeviceConnectionStateHandler OnDeviceConnectionStateChanged;
        public event CardDataStateHandler OnCardDataState;
        public event DataReceivedHandler OnDataReceived;
        public event DeviceResponseHandler OnDeviceResponse;
        public event DeviceExtendedResponseHandler OnDeviceExtendedResponse;
        public event ARQCReceivedHandler OnARQCReceived;

        public static readonly MTDeviceInformation SimulatedReader = new MTDeviceInformation { Name = "B441789", Address = @"USB\VID_0801&PID_0002\B441789" };
        public static string DropFolder = Environment.GetEnvironmentVariable("MTSCRA_DROP") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "reader");

        private MTConnectionType connectionType;
        private string address;
        private Timer watcher;
        private volatile bool inTransaction;

        public void requestDeviceList(MTConnectionType type)
        {
            var list = type == MTConnectionType.USB ? new List<MTDeviceInformation> { SimulatedReader } : new List<MTDeviceInformation>();
            OnDeviceList?.Invoke(this, type, list);
        }

        public void setConnectionType(MTConnectionType type) { connectionType = type; }
        public void setAddress(string deviceAddress) { address = deviceAddress; }
        public bool isDeviceConnected() { return watcher != null; }
        /// <summary>
        /// These are fixed answers: every open reader counts as EMV-capable and none as OEM,
        /// whatever device was named, where the SDK reports what the attached reader is.
        /// </summary>
        public bool isDeviceEMV() { return isDeviceConnected(); }
        public bool isDeviceOEM() { return false; }

        public void openDevice()
        {
            if (watcher != null)
                return;
            OnDeviceConnectionStateChanged?.Invoke(this, MTConnectionState.Connecting);
            if (connectionType != MTConnectionType.USB || address != SimulatedReader.Address)
            {
                OnDeviceConnectionStateChanged?.Invoke(this, MTConnectionState.Error);
                OnDeviceConnectionStateChanged?.Invoke(this, MTConnectionState.Disconnected);
                return;
            }
            Directory.CreateDirectory(DropFolder);
            watcher = new Timer(_ => ReadDroppedCards(), null, 200, 200);
            OnDeviceConnectionStateChanged?.Invoke(this, MTConnectionState.Connected);
        }

        public void closeDevice()
        {
            if (watcher == null)
                return;
            OnDeviceConnectionStateChanged?.Invoke(this, MTConnectionState.Disconnecting);
            watcher.Dispose();
            watcher = null;
            inTransaction = false;
            OnDeviceConnectionStateChanged?.Invoke(this, MTConnectionState.Disconnected);
        }

        /// <summary>
        /// "000168" asks for the EMV message format; the reader answers 0001 and its format (00).
        /// </summary>
        public int sendCommandToDevice(string command)
        {
            if (!isDeviceConnected())
                return 9;
            // Every command other than 000168 gets the fixed answer 0000, and
            // OnDeviceExtendedResponse is never raised here, where a real reader answers each
            // command from its own state.
            OnDeviceResponse?.Invoke(this, command == "000168" ? "000100" : "0000");
            return 0;
        }

        public int startTransaction(byte startStatus, byte cardType, byte timeout, byte[] amount, byte cashBack, byte[] cashBackAmount, byte[] supportedStatusCode, byte messageFormat)
        {
            // Only a card type that includes bit 0x02 starts a transaction here; the amount,
            // timeout and other arguments are ignored, so no timeout ends it, and only
            // cancelTransaction, closeDevice or a read .arqc file does.
            if (!isDeviceConnected() || (cardType & 0x02) == 0)
                return 9;
            inTransaction = true;
            return 0;
        }

        public int cancelTransaction()
        {
            inTransaction = false;
            return 0;
        }

        private int reading;

        private void ReadDroppedCards()
        {
            if (Interlocked.Exchange(ref reading, 1) == 1)
                return;
            try
            {
                foreach (string file in Directory.GetFiles(DropFolder).OrderBy(f => f, StringComparer.Ordinal))
                {
                    if (file.EndsWith(".swipe", StringComparison.OrdinalIgnoreCase))
                    {
                        var card = new CardData();
                        foreach (string line in File.ReadAllLines(file).Where(l => l.Contains("=")))
                            card.fields[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
                        File.Delete(file);
                        OnCardDataState?.Invoke(this, MTCardDataState.MSR_Data_Ready);
                        OnDataReceived?.Invoke(this, card);
                    }
                    else if (file.EndsWith(".arqc", StringComparison.OrdinalIgnoreCase) && inTransaction)
                    {
                        byte[] arqc = TLVHex(File.ReadAllText(file));
                        File.Delete(file);
                        inTransaction = false;
                        OnARQCReceived?.Invoke(this, arqc);
                    }
                }
            }
            catch (IOException)
            {
                // a file still being written is read on the next pass
            }
            finally
            {
                reading = 0;
            }
        }

        private static byte[] TLVHex(string hex)
        {
            hex = new string(hex.Where(Uri.IsHexDigit).ToArray());
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }
    }
}
