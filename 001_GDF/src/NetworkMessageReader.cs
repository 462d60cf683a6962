using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace GDF
{
    /// <summary>
    /// Leest een Multiplay-synchronisatiebericht uit.
    /// </summary>
    public class NetworkMessageReader
    {
        private List<bool> bits;

        public NetworkMessageReader(byte[] message)
        {
            // The bits are in the same order the builder produced, least significant bit of each
            // byte first.
            BitArray bitEncoder = new BitArray(message);
            bool[] encodedBitsAsBool = new bool[bitEncoder.Length];
            bitEncoder.CopyTo(encodedBitsAsBool, 0);
            bits = new List<bool>(encodedBitsAsBool);
        }

        /// <summary>
        /// Slaan de opgegeven aantal Bytes over.
        /// </summary>
        /// <param name="amountOfBytes"></param>
        public void SkipBytes(int amountOfBytes)
        {
            // This throws if fewer bits remain than requested.
            bits.RemoveRange(0, amountOfBytes * 8);
        }

        /// <summary>
        /// Bevat het aantal ongelezen bits.
        /// </summary>
        public int BitsLeft
        {
            get
            {
                // This count includes the builder's padding and terminator bits, so it is never
                // zero right after the last value.
                return bits.Count;
            }
        }

        /// <summary>
        /// Haal een boolean uit het bericht en stop het verder in de verwerking.
        /// </summary>
        /// <returns></returns>
        public bool PopBool()
        {
            // This throws when no bits remain.
            bool value = bits[0];
            bits.RemoveAt(0);
            return value;
        }

        /// <summary>
        /// Haal een byte uit het bericht en stop het verder in de verwerking.
        /// </summary>
        /// <returns></returns>
        public byte PopByte()
        {
            return popBytesFromBits(1)[0];
        }

        /// <summary>
        /// Haal een short uit het bericht en stop het verder in de verwerking.
        /// </summary>
        /// <returns></returns>
        public short PopShort()
        {
            byte[] bytes = popBytesFromBits(2);
            return Methods.ToShort(bytes);
        }

        /// <summary>
        /// Haal een float uit het bericht en stop het verder in de verwerking.
        /// </summary>
        /// <returns></returns>
        public float PopFloat()
        {
            byte[] bytes = popBytesFromBits(4);
            return Methods.ToFloat(bytes);
        }

        /// <summary>
        /// Haal een string uit het bericht en stop het verder in de verwerking.
        /// </summary>
        /// <returns></returns>
        public string PopString()
        {
            // It reads exactly StringLength bytes, matching AddString. The space padding is left
            // in, and callers trim it.
            byte[] bytes = popBytesFromBits(Game.Settings.Multiplay.StringLength);
            return ASCIIEncoding.ASCII.GetString(bytes);
        }

        /// <summary>
        /// Haal een Uint uit het bericht en stop het verder in de verwerking.
        /// </summary>
        /// <returns></returns>
        public uint PopUint()
        {
            byte[] bytes = popBytesFromBits(4);
            return Methods.ToUint(bytes);
        }

        /// <summary>
        /// Haal een int uit het bericht en stop het verder in de verwerking.
        /// </summary>
        /// <returns></returns>
        public int PopInt()
        {
            byte[] bytes = popBytesFromBits(4);
            return Methods.ToInt(bytes);
        }

        /// <summary>
        /// Haal een object met het meegestuurde type uit het bericht.
        /// </summary>
        /// <param name="valueType"></param>
        /// <returns></returns>
        public object PopObject(Enums.NetworkMessageValueType valueType)
        {
            if (valueType == Enums.NetworkMessageValueType.Bool)
            {
                return PopBool();
            }
            else if (valueType == Enums.NetworkMessageValueType.Byte)
            {
                return PopByte();
            }
            else if (valueType == Enums.NetworkMessageValueType.Int16)
            {
                return PopShort();
            }
            else if (valueType == Enums.NetworkMessageValueType.Single)
            {
                return PopFloat();
            }
            else if (valueType == Enums.NetworkMessageValueType.String)
            {
                // Only in PopObject is the string trimmed here.
                return PopString().TrimEnd();
            }
            else if (valueType == Enums.NetworkMessageValueType.UInt32)
            {
                return PopUint();
            }
            else if (valueType == Enums.NetworkMessageValueType.Int32)
            {
                return PopInt();
            }

            // Vector3, Type and unknown value types return null without consuming any bits.
            return null;
        }

        /// <summary>
        /// Converteert de opgegevern aantal bytes in een byte array en verwijdert ze uit de verwerking.
        /// </summary>
        /// <param name="amountOfBytes"></param>
        /// <returns></returns>
        private byte[] popBytesFromBits(int amountOfBytes)
        {
            // Reads from the front of the remaining bits and removes them only after the
            // conversion.
            BitArray bitConvertor = new BitArray(bits.ToArray());
            byte[] bytes = Methods.ToByteArray(bitConvertor, 0, amountOfBytes * 8);
            bits.RemoveRange(0, amountOfBytes * 8);

            return bytes;
        }
    }
}
