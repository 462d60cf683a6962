/*
 * Builds a message as a list of bits. A bool takes one bit; every other value adds its bytes'
 * bits, least significant first within each byte, so values after a bool are not byte aligned.
 * CreateMessage pads to a whole byte, appends eight bytes of 42 as a terminator and packs the bits
 * into bytes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace GDF
{
    /// <summary>
    /// Levert functies om een Multiplay-synchroniseerbericht mee te maken.
    /// </summary>
    public class NetworkMessageBuilder
    {
        private List<bool> bits = new List<bool>();

        public NetworkMessageBuilder()
        {
        }

        /// <summary>
        /// Maak het bericht in byte array format.
        /// </summary>
        /// <returns></returns>
        public byte[] CreateMessage()
        {
            // vul tot het einde van de byte
            while (bits.Count % 8 != 0)
            {
                // Zero bits fill up to the next byte boundary so the terminator starts on one: 9
                // bits get 7 padding bits, making 16, then the terminator adds 64.
                bits.Add(false);
            }

            // create terminator
            for (int i = 0; i < 8; i++)
            {
                AddByte(42);
            }

            BitArray bitEncoder = new BitArray(bits.ToArray());
            return Methods.ToByteArray(bitEncoder, 0, bitEncoder.Length);
        }

        public void AddBool(bool value)
        {
            bits.Add(value);
        }

        public void AddByte(byte value)
        {
            addBytesToBits(new byte[] { value });
        }

        public void AddShort(short value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            addBytesToBits(bytes);
        }

        public void AddFloat(float value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            addBytesToBits(bytes);
        }

        public void AddString(string value)
        {
            string stringValue = value;
            // Strings are fixed length so the reader can pop a known count. With StringLength 4,
            // "ab" becomes "ab  " and "abcdef" becomes "abcd". ASCII encoding turns characters
            // outside ASCII into question marks.
            if (stringValue.Length > Game.Settings.Multiplay.StringLength)
            {
                stringValue = stringValue.Substring(0, Game.Settings.Multiplay.StringLength);
            }

            while (stringValue.Length < Game.Settings.Multiplay.StringLength)
            {
                stringValue += " ";
            }

            byte[] bytes = ASCIIEncoding.ASCII.GetBytes(stringValue);
            addBytesToBits(bytes);
        }

        public void AddUint(uint value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            addBytesToBits(bytes);
        }

        public void AddInt(int value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            addBytesToBits(bytes);
        }

        /// <summary>
        /// Voeg een object toe op basis van zijn type.
        /// </summary>
        /// <param name="value"></param>
        public void AddObject(object value)
        {
            // At most one of these tests matches a given value; a value of any other type,
            // including null, adds no bits.
            if (value is bool) AddBool((bool)value);
            if (value is byte) AddByte((byte)value);
            if (value is short) AddShort((short)value);
            if (value is float) AddFloat((float)value);
            if (value is string) AddString((string)value);
            if (value is uint) AddUint((uint)value);
            if (value is int) AddInt((int)value);
        }

        private void addBytesToBits(byte[] bytes)
        {
            BitArray newValueBitArr = new BitArray(bytes);
            bool[] newValueBoolArr = new bool[newValueBitArr.Count];
            newValueBitArr.CopyTo(newValueBoolArr, 0);
            bits.AddRange(newValueBoolArr);
        }
    }
}
