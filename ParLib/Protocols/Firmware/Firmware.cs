using System;
using System.Collections.Generic;
using System.Linq;
using ParLib.Protocols.Firmware.Messages;

namespace ParLib.Protocols.Firmware
{
    /// <summary>
    ///  Serial protocol based on Jaltadex GPD-515P Serial Communication Reference MGP-SER-6
    /// </summary>
    public class Firmware
    {
        public static readonly int BUFFER_SIZE = 128;

        public Firmware()
        {
            _buffer = new Queue<byte>(BUFFER_SIZE);
        }

        //Possible states of state machine
        enum State
        {
            MESSAGE_START,
            COMMAND_CHAR,
            STATUS_BYTE,
            ERROR_BYTE,
            CHECKSUM_BYTE,
            SIZE_BYTE1,
            SIZE_BYTE2,
            CALC_CHECKSUM
        }

        private State _state;           //current state of state machine
        private Queue<Byte> _buffer;    //buffer for saving data from state machine
        private short _checksum;        //end checksum
        private int _checksumErrors;    //number of checksum errors ~stat
        private int _msgId;             //id of message

        private int _msgSize;           //message size 
        private int _bytesRemain;       //bytes remaining to read in message

        /// <summary>
        /// Process one byte of incoming data for the observing the protocol.
        /// </summary>
        /// <param name="c">byte received from communications</param>
        /// <returns></returns>
        public FirmwareMessage process(byte c)
        {
            FirmwareMessage rtnMsg = null;  //return msg
            bool msgComplete = false;

            //save value in buffer, drop values in start state
            _buffer.Enqueue(c);
            switch (_state)
            {
                case State.MESSAGE_START:
                    _buffer.Clear();           //clear buffer, to start off with message start
                    _buffer.Enqueue(c);
                    //reset Checksum
                    _checksum = 0;
                    _checksum += c;
                    // An 'S' frame keeps 'S' in the high byte of _msgId and the command character
                    // in the low byte. A ':' frame's _msgId is just ':'.
                    if (c == (byte)'S')        //look for S
                    {
                        _msgId = c << 8;
                        _state = State.COMMAND_CHAR;
                    }
                    else if (c == ':')       //look for :
                    {
                        _msgId = c;
                        _msgSize = 0;
                        _state = State.SIZE_BYTE1;
                    }
                    break;
                case State.COMMAND_CHAR:
                    _checksum += c;
                    // Unknown command characters drop the frame. Those bytes stay in the buffer
                    // until the next MESSAGE_START clears it.
                    _msgId |= c;
                    _msgSize = 0;
                    switch (c)
                    {
                        case (byte)'a':
                        case (byte)'b':
                        case (byte)'e':
                        case (byte)'l':
                        case (byte)'p':
                        case (byte)'r':
                        case (byte)'u':
                            _state = State.STATUS_BYTE;
                            break;
                        case (byte)'v':         //special case
                            // 'v' frames have a fixed body of 11 bytes, then a checksum byte, with
                            // no size field.
                            _bytesRemain = 11;  //read 11 remaining bytes
                            _state = State.CALC_CHECKSUM;
                            break;
                        default:
                            _state = State.MESSAGE_START;
                            break;
                    }
                    break;
                case State.STATUS_BYTE:
                    _checksum += c;
                    _state = State.ERROR_BYTE;
                    break;
                case State.ERROR_BYTE:
                    _checksum += c;
                    _state = State.CHECKSUM_BYTE;
                    break;
                case State.CHECKSUM_BYTE:
                    // This negates the running sum and then subtracts the received byte. The
                    // result shifted left by 8 is zero only when the sum of all bytes, including
                    // the checksum byte, is 0 mod 256.
                    _checksum = (short)((_checksum ^ -1) + 1);      //two's compliment
                    _checksum -= c;                                 //which e.q to: mod((-checksum + c),256)
                    _checksum <<= 8;
                    if (_checksum == 0)
                    {
                        _checksumErrors = 0;
                    }
                    else
                    {
                        _checksumErrors++;
                    }
                    // A frame is returned even when its checksum fails. Only _checksumErrors
                    // records the failure.
                    msgComplete = true; //send message here
                    break;
                case State.SIZE_BYTE1:
                    _checksum += c;
                    if (c > 0x2F && c < 0x3A)           //compute next digit of hex number
                    {
                        // This decodes the high ASCII hex digit: '0' to '9' (0x30 to 0x39) and
                        // uppercase 'A' to 'F' (0x41 to 0x46). Any other character adds nothing.
                        _msgSize += (c - 48) * 16;
                    }
                    else if (c > 0x40 && c < 0x47)
                    {
                        _msgSize += (c - 55) * 16;
                    }
                    _state = State.SIZE_BYTE2;
                    break;
                case State.SIZE_BYTE2:
                    _checksum += c;
                    if (c > 0x2F && c < 0x3A)
                    {
                        _msgSize += (c - 48);
                    }
                    else if (c > 0x40 && c < 0x47)
                    {
                        _msgSize += (c - 55);
                    }
                    //Each ':' will mean data is 8-bit data. 
                    //(each hex digit will be 2 chars now).
                    //For example: ':0AF3' means 10, OxAF3 mem locs read
                    _bytesRemain += _msgSize * 2 + 7;
                    _state = State.CALC_CHECKSUM;
                    break;
                case State.CALC_CHECKSUM:
                    _checksum += c;
                    _bytesRemain--;
                    if (_bytesRemain == 0)
                    {
                        //next byte read should be checksum; every frame completes there
                        _state = State.CHECKSUM_BYTE;
                    }
                    break;
            }

            if (msgComplete)
            {
                // The buffer is drained completely, so the next frame starts empty.
                _state = State.MESSAGE_START;
                byte[] responseData = new byte[_buffer.Count];
                //transfer complete data packet over
                for (int i = 0; i < responseData.Length; i++)
                {
                    responseData[i] = _buffer.Dequeue();
                }
                //create msg object
                rtnMsg = FirmwareMessageFactory.Build(responseData);
            }

            return rtnMsg;
        }
    }
}
