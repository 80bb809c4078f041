/*
 * Models one serial packet: a descriptor byte whose bits hold a has-data flag (0x80), a batch flag
 * (0x40), a four-bit batch length (bits 2 to 5) and a failed flag (bit 0), plus an address, a
 * 64-byte data store and a 16-bit checksum. DataLength and PacketLength are derived from the
 * descriptor. ComputeChecksum covers only DataLength data bytes, so it must run after the
 * descriptor and data are final and before Checksum is read.
 */
using System;

class SerialPacket
{
    private byte _Address;
    private byte _PacketDescriptor;
    private UInt16 _Checksum;
    private byte[] Data;

    public SerialPacket()
    {
        // Each of these setters edits _PacketDescriptor, so afterwards the descriptor is zero and
        // DataLength is 0.
        this.HasData = false;
        this.IsBatch = false;
        this.Address = 0;
        this.BatchLength = 0;
        this.Checksum = 0;
        this.CommandFailed = 0;
        // 64 bytes covers the largest batch, 15 × 4 = 60 data bytes.
        Data = new byte[64];
    }

    public byte Address
    {
        get
        {
            return _Address;
        }
        set
        {
            _Address = value;
        }
    }

    public byte PacketDescriptor
    {
        get
        {
            return _PacketDescriptor;
        }
        set
        {
            _PacketDescriptor = value;
        }
    }

    public UInt16 Checksum
    {
        get
        {
            return _Checksum;
        }
        set
        {
            _Checksum = value;
        }
    }

    public bool IsBatch
    {
        get
        {
            if ((_PacketDescriptor & 0x40) != 0)
                return true;
            else
                return false;
        }
        set
        {
            if (value) _PacketDescriptor |= 0x40;
            else
            {
                // OR then XOR clears bit 0x40 whatever its prior state, e.g. 0xC8 becomes 0x88.
                _PacketDescriptor |= 0x40;
                _PacketDescriptor ^= 0x40;
            }
        }
    }

    public bool HasData
    {
        get
        {
            if ((_PacketDescriptor & 0x80) != 0)
                return true;
            else
                return false;
        }
        set
        {
            if (value)
                _PacketDescriptor |= 0x80;
            else
            {
                _PacketDescriptor |= 0x80;
                _PacketDescriptor ^= 0x80;
            }
        }
    }

    public byte BatchLength
    {
        get
        {
            return (byte)((_PacketDescriptor >> 2) & 0x0F);
        }
        set
        {
            // Only the low four bits are kept, so 17 is stored as 1; bits 0x3C are cleared before
            // the new value is shifted in.
            value = (byte)(value & 0x0F);
            _PacketDescriptor |= 0x3C;
            _PacketDescriptor ^= 0x3C;
            _PacketDescriptor |= (byte)(value << 2);
        }
    }

    public byte CommandFailed
    {
        get
        {
            return (byte)(_PacketDescriptor & 0x01);
        }
        set
        {
            value = (byte)(value & 0x01);
            _PacketDescriptor |= 0x01;
            _PacketDescriptor ^= 0x01;
            _PacketDescriptor |= value;
        }
    }

    public byte DataLength
    {
        get
        {
            // Example: descriptor 0xC8 has both flags and batch length (0xC8 >> 2) & 0x0F = 2, so
            // DataLength is 8 and PacketLength 15; 0x80 alone gives 4, no has-data flag gives 0.
            if (HasData && IsBatch)
                return (byte)(BatchLength * 4);
            else if (HasData && !IsBatch)
                return 4;
            else
                return 0;
        }
    }

    public byte PacketLength
    {
        get
        {
            // Seven fixed bytes: three tag bytes, descriptor, address and two checksum bytes.
            return (byte)(DataLength + 7);
        }
    }

    public void SetDataByte(int index, byte value)
    {
        // The index is not checked against DataLength; anything outside 0 to 63 throws
        // IndexOutOfRangeException.
        Data[index] = value;
    }

    public Byte GetDataByte(int index)
    {
        return Data[index];
    }

    public void ComputeChecksum()
    {
        UInt16 sum;
        int i;

        // The tag bytes are added as constants since they are not stored; the largest total is 337
        // + 2 × 255 + 60 × 255 = 16147, so the 16-bit sum cannot wrap.
        sum = 0;

        //SNP Packet Tag
        sum += 0x73; //'s'
        sum += 0x6E; //'n'
        sum += 0x70; //'p'

        sum += _PacketDescriptor;
        sum += _Address;

        for (i = 0; i < DataLength; i++)
        {
            sum += Data[i];
        }
        _Checksum = sum;
    }

}
