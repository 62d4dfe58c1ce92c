using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalveLor.Protocols.ProBatteryProtocol;

/// <summary>
/// Frames binary battery messages from a byte stream using the MessageState chain. State and
/// partial frames persist across Add calls.
/// </summary>
public class MessageFinder
{
    private readonly List<byte> _buffer = new List<byte>();
    private readonly List<byte> _messageBuffer = new List<byte>();
    private readonly object _bufferLock = new object();
    private bool _ackReceived;

    public event EventHandler<MessageFoundArgs> MessageFound;
    public event EventHandler<List<byte>> MessageFoundWithHeader;

    private MessageState _currentState = new SearchState();

    public void Add(List<byte> bytes)
    {
        lock (_bufferLock)
        {
            _buffer.AddRange(bytes);
            FindMessage();
            // Each chunk is processed completely, so the raw buffer never carries over; only
            // parser state and _messageBuffer do.
            _buffer.Clear();   
        }
    }

    protected virtual void FireMessageFoundWithHeader(List<byte> e)
    {
        MessageFoundWithHeader?.Invoke(this, e);
    }

    /// <summary>
    /// Runs on a thread-pool thread and takes _bufferLock, so it does not overlap a concurrent Add. A
    /// lone start byte with nothing following within 10 ms is reported as a single-byte message of
    /// that type.
    /// </summary>
    private void CheckIfSingleAck()
    {
        lock (_bufferLock)
        {
            if (_ackReceived && _currentState is FindStx findStx)
            {
                var startType = findStx.StartType;
                _currentState = new SearchState();
                FireMessageFoundWithHeader(_messageBuffer);
                FireMessageFound(new List<byte>(), startType);
                _messageBuffer.Clear();
            }
        }
    }

    private void FindMessage()
    {
        for (var i = 0; i < _buffer.Count; i++)
        {
            var bte = _buffer[i];
            // A new byte cancels any pending single-ack check from the previous byte.
            _ackReceived = false;
            _currentState = _currentState.CheckByte(bte);
            if (_currentState is MessageFoundState messageFound)
            {
                var startType = messageFound.StartType;
                _currentState = new SearchState();
                _messageBuffer.Add(bte);
                // StartType.None marks a full framed message. Removing the first two bytes and the
                // last byte drops the start type, STX and ETX. The command byte, any length byte,
                // the payload and the checksum all remain in the payload.
                if (startType == StartType.None)
                {
                    FireMessageFoundWithHeader(_messageBuffer);
                    _messageBuffer.RemoveAt(0); //stx
                    _messageBuffer.RemoveAt(0); //cmd
                    _messageBuffer.RemoveAt(_messageBuffer.Count - 1); //end

                    var answer = new List<byte>(_messageBuffer);

                    FireMessageFound(answer, startType);
                }
                else
                {
                    // The frame began with a start byte that was not followed by STX. It is
                    // reported as a one-byte message with an empty payload. The byte that ended it
                    // is scanned again, as it may start the next message.
                    FireMessageFoundWithHeader(_messageBuffer);
                    FireMessageFound(new List<byte>(), startType);
                    i--;
                }

                _messageBuffer.Clear();
            }
            else
            {
                if (_currentState is not SearchState)
                {
                    _messageBuffer.Add(bte);
                }
                else
                {
                    _messageBuffer.Clear();
                }

                if(_currentState is FindStx)
                {
                    _ackReceived = true;
                    Task.Run(async () =>
                    {
                        await Task.Delay(10);
                        CheckIfSingleAck();
                    });
                }
            }
        }
    }

    private void FireMessageFound(List<byte> e, StartType startType)
    {
        MessageFound?.Invoke(this, new MessageFoundArgs
        {
            Bytes = e,
            StartType = startType
        });
    }
}
