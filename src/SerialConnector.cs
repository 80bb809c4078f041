using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;

delegate void SerialPacketReceivedEventHandler(SerialPacket packet);
delegate void SerialPacketErrorEventHandler(String message);

/// <summary>
/// Frames outgoing packets and reassembles incoming bytes into packets. Received and error events
/// fire on the thread that raises DataReceived, which is a worker thread, not the UI thread.
/// </summary>
class SerialConnector : SerialPort
{
    private SerialPacketReceivedEventHandler PacketReceivedHandlers;
    private SerialPacketErrorEventHandler PacketErrorHandlers;
    private byte[] RXBuffer;
    private int RXBufPtr;
    private SerialPacket RXPacket;

    private SerialPacket[] TXPacketBuffer;

    /// <summary>
    /// If setup throws, the port is disposed before the exception leaves.
    /// </summary>
    public SerialConnector()
    {
        bool created = false;
        try
        {
            this.RXBuffer = new byte[1000];
            this.RXBufPtr = 0;
            this.RXPacket = new SerialPacket();
            this.TXPacketBuffer = new SerialPacket[20];
            this.DataReceived += new SerialDataReceivedEventHandler(SerialDataReceived);
            created = true;
        }
        finally
        {
            if (!created)
            {
                base.Dispose(true);
            }
        }
    }

    public void TransmitPacket(SerialPacket packet)
    {
        // 100 bytes covers the largest packet, which is 67 bytes.
        byte[] buffer = new byte[100];

        buffer[0] = (byte)'s';
        buffer[1] = (byte)'n';
        buffer[2] = (byte)'p';
        buffer[3] = packet.PacketDescriptor;
        buffer[4] = packet.Address;

        try
        {
            for (int i = 0; i < packet.DataLength; i++) { buffer[i + 5] = packet.GetDataByte(i); }
            packet.ComputeChecksum();
            // Checksum goes out high byte first; the receive side reads it back the same way.
            buffer[packet.DataLength + 5] = (byte)(packet.Checksum >> 8);
            buffer[packet.DataLength + 6] = (byte)(packet.Checksum & 0xFF);
            this.Write(buffer, 0, packet.PacketLength);
        }
        catch (Exception)
        {
            // Any failure, including a closed port, is reported through the error event instead of
            // being thrown.
            this.raise_OnSerialPacketError("FAILED TO TRANSMIT PACKET.  Is the COM port connnected?");
        }
    }
    /// <summary>
    /// Unlike TransmitPacket, exceptions from this write reach the caller.
    /// </summary>
    public void TransmitRaw(string data)
    {
        this.Write(data);
    }

    public event SerialPacketReceivedEventHandler OnSerialPacketReceived
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        add
        { PacketReceivedHandlers = (SerialPacketReceivedEventHandler)System.Delegate.Combine(this.PacketReceivedHandlers, value); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        remove
        { PacketReceivedHandlers = (SerialPacketReceivedEventHandler)System.Delegate.Remove(this.PacketReceivedHandlers, value); }
    }

    protected void raise_OnSerialPacketReceived(SerialPacket packet)
    {
        // Copied to a local so that a handler removed on another thread between the check and the
        // call cannot leave a null delegate to invoke.
        SerialPacketReceivedEventHandler evt = this.PacketReceivedHandlers;
        if (evt != null)
            evt(packet);
    }

    public event SerialPacketErrorEventHandler OnSerialPacketError
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        add
        { PacketErrorHandlers = (SerialPacketErrorEventHandler)System.Delegate.Combine(this.PacketErrorHandlers, value); }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        remove
        { PacketErrorHandlers = (SerialPacketErrorEventHandler)System.Delegate.Remove(this.PacketErrorHandlers, value); }
    }

    protected void raise_OnSerialPacketError(String message)
    {
        SerialPacketErrorEventHandler evt = this.PacketErrorHandlers;
        if (evt != null)
            evt(message);
    }

    internal void SerialDataReceived(object sender, SerialDataReceivedEventArgs e)
    {
        int DataToRead = 0;
        int ChkPtr = 0;
        int PktPtr = 0;
        int i = 0;
        bool HeaderFound;
        bool _Batch;
        bool _HasData;
        byte RXPacketDataLength;
        byte RXAddress;
        byte RXDescriptor;
        UInt16 RXChecksum;
        int RXLength = 0;
        SerialPacket RXPacket = null;

        try
        {
            DataToRead = BytesToRead;

            // Clamp so at most 999 bytes are ever held. When the buffer is full nothing is read,
            // and the bytes stay in the port until a later event.
            if (DataToRead + RXBufPtr >= RXBuffer.Length)
            {
                DataToRead = RXBuffer.Length - 1 - RXBufPtr;
            }

            RXLength = Read(RXBuffer, RXBufPtr, DataToRead);
        }
        catch (Exception ex)
        {
            raise_OnSerialPacketError("ERROR: FAILED TO READ SERIAL DATA. Exception: " + ex.Message);
            return;
        }


        RXBufPtr += RXLength;

        // Each pass handles at most one packet; looping continues while enough bytes remain for
        // another.
        while (RXBufPtr >= 7)  //min size of packet is 7 bytes
        {

            HeaderFound = false;
            // Stops two short so ChkPtr + 2 stays in range. The three bytes compared are the 's',
            // 'n', 'p' tag.
            for (ChkPtr = 0; ChkPtr < (RXBufPtr - 2); ChkPtr++)
            {
                if ((RXBuffer[ChkPtr] == 's') && (RXBuffer[ChkPtr + 1] == 'n') && (RXBuffer[ChkPtr + 2] == 'p'))
                {
                    HeaderFound = true;
                    //Header found at this location:
                    PktPtr = ChkPtr;
                    break;
                }
            }


            if (!HeaderFound)
            {
                //No header found -- trim buffer to last three bytes received, to avoid
                //repeatedly trying to find header from ground up every time we add
                //new bytes to the buffer.
                //I.e. the start of a header may be at the end of this record, so keep
                //those valid bytes for next round in case a new byte completes it.
                RXBuffer[0] = RXBuffer[RXBufPtr - 3];
                RXBuffer[1] = RXBuffer[RXBufPtr - 2];
                RXBuffer[2] = RXBuffer[RXBufPtr - 1];
                RXBufPtr = 3;
            }


            int RXPktLen = RXBufPtr - PktPtr;
            if (HeaderFound && (RXPktLen >= 7))
            {
                //Check if we have enough bytes to fill out the complete packet:

                //Packet descriptor and address are the next two bytes we receive:
                RXDescriptor = RXBuffer[PktPtr + 3];
                RXAddress = RXBuffer[PktPtr + 4];

                // From here on, DataToRead holds the full packet length, not a read count.
                if ((RXDescriptor & 0x80) != 0) _HasData = true; else _HasData = false;
                if ((RXDescriptor & 0x40) != 0) _Batch = true; else _Batch = false;

                //Data length is dependant on batch operation:

                if (_HasData && !_Batch) DataToRead = 7 + 4;
                else if (_HasData && _Batch)
                {
                    RXPacketDataLength = (byte)((RXDescriptor >> 2) & 0x0F);
                    DataToRead = (RXPacketDataLength * 4) + 7;
                }
                else if (!_HasData) DataToRead = 7 + 0;

                //Do we have the complete packet yet?
                if (RXPktLen >= DataToRead)
                {
                    // A fresh packet per message, so a handler may keep the reference after this
                    // method moves on.
                    RXPacket = new SerialPacket();
                    RXPacket.Address = RXAddress;
                    RXPacket.PacketDescriptor = RXDescriptor;

                    PktPtr += 5;
                    for (i = 0; i < RXPacket.DataLength; i++)
                    {
                        RXPacket.SetDataByte(i, RXBuffer[PktPtr + i]);
                    }

                    // Checksum is the last two bytes of the packet, high byte first. PktPtr - 5 +
                    // DataToRead is the index just past the packet.
                    RXChecksum = (UInt16)((RXBuffer[PktPtr - 5 + DataToRead - 2] << 8) | RXBuffer[PktPtr - 5 + DataToRead - 1]);

                    RXPacket.ComputeChecksum();
                    // A packet with a bad checksum is still consumed whole, so scanning resumes
                    // after it rather than one byte into it.
                    if (RXChecksum == RXPacket.Checksum)
                    {
                        raise_OnSerialPacketReceived(RXPacket);
                    }
                    else raise_OnSerialPacketError("Received packet with bad checksum.  Packet discarded.");


                    //Delete consumed buffer data:
                    for (i = 0; i < RXBufPtr - (PktPtr - 5 + DataToRead); i++)
                    {
                        // Shifting down also drops any junk bytes ahead of the header. Example: a
                        // header at 2 with 4 data bytes ends at 13, so 13 bytes are removed.
                        RXBuffer[i] = RXBuffer[PktPtr - 5 + DataToRead + i];
                    }
                    RXBufPtr -= (PktPtr - 5 + DataToRead);
                }
                else break; //Didn't have enough bytes in buffer.
            }
            else break;  //No header, or not enough bytes in this buffer (yet) to satisfy request
        }
    }

}
