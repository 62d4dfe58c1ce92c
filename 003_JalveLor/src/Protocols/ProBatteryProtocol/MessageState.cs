/*
 * A byte-at-a-time state machine for frames: each CheckByte call takes one byte and returns the
 * state for the next byte. A frame opens with a start byte, then 2, then a command byte that picks
 * either a length byte followed by that many data bytes or exactly two data bytes, then one
 * checksum byte and a closing 3. A start byte not followed by 2 yields a MessageFoundState
 * carrying that start type, and a completed frame yields one with StartType.None. Most transitions
 * create a new state object, so ReadState's counter starts fresh for each frame.
 */
using System.Transactions;

namespace JalveLor.Protocols.ProBatteryProtocol;

internal abstract class MessageState
{
    public abstract MessageState CheckByte(byte value);
}

internal class SearchState : MessageState
{
    public override MessageState CheckByte(byte value)
    {
        switch ((StartType)value)
        {
            case StartType.Command:
            case StartType.Event:
            case StartType.Response:
            case StartType.NACK:
            case StartType.CAN:
                // The byte is cast to StartType, so only these five values open a frame; any other
                // byte keeps the search going.
                return new FindStx((StartType)value);
        }
        return this;
    }
}

internal class FindStx : MessageState
{
    public FindStx(StartType value)
    {
        StartType = value;
    }

    public StartType StartType { get; }

    public override MessageState CheckByte(byte value)
    {
        if (value == 2)
        {
            return new FindCmd();
        }
        // Any byte other than 2 ends the frame as a lone start byte; this byte is not part of it,
        // and the caller scans it again.
        return new MessageFoundState(StartType);
    }
}

internal class FindCmd : MessageState
{
    public override MessageState CheckByte(byte value)
    {
        switch (value)
        {
            case 0xea:
                return new FindLength();
            case 0x8b:
                return new ReadState(2);
        }

        // An unknown command byte drops the partial frame and returns to searching.
        return new SearchState();
    }
}

internal class FindLength : MessageState
{
    public override MessageState CheckByte(byte value)
    {
        // A length of 0 goes straight to the checksum, because ReadState moves on only after at
        // least one read.
        if (value == 0)
        {
            return new FindChSum();
        }
        return new ReadState(value);
    }
}

internal class ReadState : MessageState
{
    private readonly int _readSize;

    private int _bytesRead;
    public ReadState(int readSize)
    {
        _readSize = readSize;
    }
    public override MessageState CheckByte(byte value)
    {
        // Example: ReadState(2) returns itself after the first byte and FindChSum after the
        // second.
        _bytesRead++;
        if (_bytesRead >= _readSize)
        {
            return new FindChSum();
        }

        return this;
    }
}

internal class FindChSum : MessageState
{
    public override MessageState CheckByte(byte value)
    {
        // The checksum byte is accepted without being checked.
        return new MessageEndState();
    }
}

internal class MessageEndState : MessageState
{
    public override MessageState CheckByte(byte value)
    {
        if (value == 3)
        {
            return new MessageFoundState(StartType.None);
        }

        return new SearchState();
    }
}

internal class MessageFoundState : MessageState
{
    public MessageFoundState(StartType startType)
    {
        StartType = startType;
    }
    public StartType StartType { get; set; }

    public override MessageState CheckByte(byte value)
    {
        // Returns itself, so the caller must replace this state to continue scanning.
        return this;
    }
}
