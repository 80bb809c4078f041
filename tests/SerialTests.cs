/*
 * Checks SerialPacket's descriptor bits, lengths and checksum, and SerialConnector's framing and
 * receive path against a pseudo-terminal. Arrive writes bytes on the master end, waits until they
 * are readable and then calls the connector's receive handler itself, so the tests do not depend
 * on the port raising DataReceived.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Xunit;

public class SerialPacketTests
{
    [Fact]
    public void FlagsAndBatchLengthKeepTheirOwnBits()
    {
        var packet = new SerialPacket();
        packet.BatchLength = 10;
        packet.HasData = true;
        packet.CommandFailed = 3;
        packet.IsBatch = true;
        // Expected layout: HasData is 0x80, IsBatch 0x40, BatchLength bits 2 to 5 and
        // CommandFailed bit 0, so 0x80 | 0x40 | (10 << 2) | 1 = 0xE9, with CommandFailed 3 adding
        // only its low bit.
        Assert.Equal(0xE9, packet.PacketDescriptor);

        packet.IsBatch = false;
        packet.BatchLength = 0x1F;
        // BatchLength 0x1F keeps its low four bits, giving 0x80 | (0xF << 2) | 1 = 0xBD; later 16
        // masks to 0, so the descriptor drops to 0.
        Assert.Equal(0xBD, packet.PacketDescriptor);
        packet.HasData = false;
        packet.CommandFailed = 0;
        packet.BatchLength = 16;
        Assert.Equal(0, packet.PacketDescriptor);
    }

    [Fact]
    public void DataLengthFollowsTheFlags()
    {
        var packet = new SerialPacket();
        packet.IsBatch = true;
        packet.BatchLength = 10;
        Assert.Equal(0, packet.DataLength);
        packet.HasData = true;
        // Ten 4-byte registers give 40 data bytes, and the frame adds three tag bytes, descriptor,
        // address and two checksum bytes for 47.
        Assert.Equal(40, packet.DataLength);
        Assert.Equal(47, packet.PacketLength);
        packet.IsBatch = false;
        Assert.Equal(4, packet.DataLength);
    }

    [Fact]
    public void ChecksumAddsTagDescriptorAddressAndData()
    {
        var packet = new SerialPacket();
        packet.PacketDescriptor = 0xCC;
        packet.Address = 2;
        for (int i = 0; i < 13; i++)
            packet.SetDataByte(i, 0xF0);
        packet.ComputeChecksum();
        // 0x151 is the sum of the tag bytes 's', 'n' and 'p'. Descriptor 0xCC is a batch of 3
        // registers, so only 12 data bytes count and the thirteenth byte that was set is left out.
        Assert.Equal(0x151 + 0xCC + 2 + 12 * 0xF0, packet.Checksum);
    }
}

/// <summary>
/// Each test gets its own pseudo-terminal and connector, and the connector's events append to
/// received and errors.
/// </summary>
public class SerialConnectorTests : IDisposable
{
    readonly Pty pty = new Pty();
    readonly SerialConnector connector = new SerialConnector();
    readonly List<SerialPacket> received = new List<SerialPacket>();
    readonly List<string> errors = new List<string>();

    public SerialConnectorTests()
    {
        connector.OnSerialPacketReceived += packet => received.Add(packet);
        connector.OnSerialPacketError += message => errors.Add(message);
        connector.PortName = pty.Path;
    }

    public void Dispose()
    {
        connector.Close();
        pty.Dispose();
    }

    void Arrive(byte[] bytes)
    {
        pty.Write(bytes);
        var watch = Stopwatch.StartNew();
        // Spins for up to 2 seconds until the bytes are readable, then reads whatever has come.
        while (connector.BytesToRead < bytes.Length && watch.ElapsedMilliseconds < 2000) { }
        connector.SerialDataReceived(connector, null);
    }

    [Fact]
    public void TransmitPacketFramesItOnTheWire()
    {
        connector.Open();
        var packet = new SerialPacket();
        packet.HasData = true;
        packet.Address = 7;
        for (int i = 0; i < 4; i++)
            packet.SetDataByte(i, (byte)(0xA0 + i));
        connector.TransmitPacket(packet);
        // Twenty bytes are asked for so that any extra byte would show; Read returns after a
        // second of silence with the 10 that came.
        Assert.Equal(Pty.Packet(0x80, 7, 0xA0, 0xA1, 0xA2, 0xA3), pty.Read(20));
    }

    [Fact]
    public void SplitPacketAndPacketBehindJunkArriveWhole()
    {
        connector.Open();
        // 0xC8 is a batch of two registers with data, so the packet carries 8 data bytes.
        byte[] first = Pty.Packet(0xC8, 4, Enumerable.Range(1, 8).Select(b => (byte)b).ToArray());
        // Six bytes are the tag, descriptor, address and one data byte, not a whole packet, so
        // nothing is delivered yet.
        Arrive(first.Take(6).ToArray());
        Assert.Empty(received);
        Arrive(first.Skip(6).ToArray());
        // The junk bytes start the tag but never complete it, and the connector must skip them
        // without reporting an error.
        Arrive(new byte[] { 0x73, 0x00, 0x6E, 0x73, 0x6E }.Concat(Pty.Packet(0x80, 9, 1, 2, 3, 4)).ToArray());

        Assert.Empty(errors);
        Assert.Equal(new[] { "4:1,2,3,4,5,6,7,8", "9:1,2,3,4" },
            received.Select(p => p.Address + ":" + string.Join(",", Enumerable.Range(0, p.DataLength).Select(p.GetDataByte))));
    }

    [Fact]
    public void BadChecksumIsReportedAndTheNextPacketStillArrives()
    {
        connector.Open();
        byte[] bad = Pty.Packet(0x80, 1, 1, 2, 3, 4);
        bad[bad.Length - 1] ^= 1;
        // The bad packet and a good one arrive in one read, and only the bad one is dropped.
        Arrive(bad.Concat(Pty.Packet(0x00, 2)).ToArray());

        Assert.Equal(new[] { "Received packet with bad checksum.  Packet discarded." }, errors);
        Assert.Equal(2, Assert.Single(received).Address);
    }

    [Fact]
    public void WithoutAnOpenPortTransmitPacketReportsAndTransmitRawThrows()
    {
        // With no port open, TransmitPacket reports through the error event instead of throwing,
        // while TransmitRaw lets the exception out.
        connector.TransmitPacket(new SerialPacket());
        Assert.Equal(new[] { "FAILED TO TRANSMIT PACKET.  Is the COM port connnected?" }, errors);
        Assert.Throws<InvalidOperationException>(() => connector.TransmitRaw("x"));
    }

    [Fact]
    public void TransmitRawSendsTheTextAsItIs()
    {
        connector.Open();
        connector.TransmitRaw("snp\r\n");
        Assert.Equal(new byte[] { 0x73, 0x6E, 0x70, 0x0D, 0x0A }, pty.Read(5));
    }
}
