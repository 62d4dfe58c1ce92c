/*
 * Frames messages out of a byte stream that may arrive in pieces. Add appends bytes and runs them
 * one at a time through the MessageState machine. Bytes seen from the start byte 2 onward collect
 * in _messageBuffer and persist between Add calls, so a frame may span chunks. When a frame
 * completes, subscribers first get the framed bytes and then a copy with the first and last byte
 * removed.
 */
using System;
using System.Collections.Generic;

namespace JalveLor.Protocols.Seltedor
{
    public class MessageFinder
    {
        private readonly List<byte> _buffer = new List<byte>();
        private readonly List<byte> _messageBuffer = new List<byte>();
        private MessageState _currentState = new SearchState();

        private bool _resetRequested;

        public event EventHandler<List<byte>> MessageFound;
        public event EventHandler<List<byte>> MessageFoundWithHeader;

        public void Add(List<byte> bytes)
        {
            // Reset only sets a flag; the clearing happens at the next Add, on the thread that
            // calls Add.
            if (_resetRequested)
            {
                // Called from another thread
                _buffer.Clear();
                _messageBuffer.Clear();
                _currentState = new SearchState();
                _resetRequested = false;
            }

            _buffer.AddRange(bytes);
            FindMessage();
            // _buffer holds only the current chunk; partial frames live on in _messageBuffer and
            // _currentState.
            _buffer.Clear();
        }

        public void Reset()
        {
            _resetRequested = true;
        }

        protected virtual void FireMessageFoundWithHeader(List<byte> e)
        {
            MessageFoundWithHeader?.Invoke(this, e);
        }

        private void FindMessage()
        {
            foreach (var currentByte in _buffer)
            {
                _currentState = _currentState.CheckByte(currentByte);

                if (_currentState is MessageFoundState)
                {
                    _currentState = new SearchState();
                    _messageBuffer.Add(currentByte);
                    // Handlers get the live buffer, which is changed right after they return, so
                    // they must copy it to keep it.
                    FireMessageFoundWithHeader(_messageBuffer);

                    // Remove the header and put the result in buffer list
                    _messageBuffer.RemoveAt(0);
                    _messageBuffer.RemoveAt(_messageBuffer.Count - 1);
                    var result = new List<byte>(_messageBuffer);
                    _messageBuffer.Clear();

                    FireMessageFound(result);
                }
                else if (_currentState is SearchState)
                {
                    // A fall back to search drops any partial frame, e.g. after a bad header
                    // checksum or a wrong end byte. That byte is not rechecked as a new start.
                    _messageBuffer.Clear();
                }
                else
                {
                    _messageBuffer.Add(currentByte);
                }
            }
        }

        private void FireMessageFound(List<byte> e)
        {
            MessageFound?.Invoke(this, e);
        }
    }
}
