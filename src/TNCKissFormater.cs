using System;
namespace QuaviNo
{
    /// <summary>
    /// This class formats bytes to use kissNetwork escape characters as byte stuffs.
    /// </summary>
    class TNCKissFormater
    {
        /// <summary>
        /// Incoming array of data
        /// </summary>
        byte[] iArray;

        /// <summary>
        /// This function takes an input array and escapes certain characters.
        /// Since ICD 1.30
        /// </summary>
        /// <param name="array">Array to be escaped</param>
        /// <returns>Escaped array</returns>
        private byte[] byteStuff(byte[] array)
        {
            // The first pass sizes the output: every byte takes one slot, and each 0xC0 or 0xDB
            // takes one more.
            int i, count;
            // test the size of the return array
            count = i = 0;
            for (; i < array.Length; i++, count++)
            {
                if (array[i] == 0xC0) count++;
                else if (array[i] == 0xDB) count++;
            }
            byte[] retArray = new byte[count];
            // populate the return array
            i = count = 0;
            for (; i < array.Length; i++, count++)
            {
                if (array[i] == 0xC0)
                {
                    // 0xC0 is written as the two-byte pair 0xDB 0xDC, so the frame delimiter never
                    // appears inside the payload.
                    retArray[count] = 0xDB;
                    count++;
                    retArray[count] = 0xDC;
                }
                else if (array[i] == 0xDB)
                {
                    // The escape byte itself is written as 0xDB 0xDD, so decoding stays
                    // unambiguous.
                    retArray[count] = 0xDB;
                    count++;
                    retArray[count] = 0xDD;
                }
                else
                {
                    retArray[count] = array[i];
                }
            }
            // return
            return retArray;
        }

        /// <summary>
        /// Strips escape characters from a byte array.
        /// Since ICD 1.30
        /// </summary>
        /// <param name="array"> Array to be trimmed </param>
        /// <returns> An array with escape characters removed </returns>
        private byte[] byteStrip(byte[] array)
        {
            int count, populate;
            bool strip;
            // compute the number of escape characters
            strip = false; // flag to trim array
            // This decodes in place and overwrites the caller's array. populate never passes
            // count, so unread bytes are never clobbered.
            for (count = populate = 0; count < array.Length; count++)
            {
                if (array[count] == 0xDB)
                {
                    if (strip)
                    {
                        // Two escape bytes in a row are kept as literal 0xDB 0xDB instead of being
                        // rejected.
                        array[populate] = 0xDB;
                        populate++;
                        array[populate] = 0xDB;
                        populate++;
                        strip = false;
                    }
                    else strip = true;
                }
                else
                {
                    if (strip)
                    {
                        if (array[count] == 0xDC)
                        {
                            array[populate] = 0xC0;
                            populate++;
                        }
                        else if (array[count] == 0xDD)
                        {
                            array[populate] = 0xDB;
                            populate++;
                        }
                        else
                        {
                            // An escape byte followed by anything other than DC or DD is passed
                            // through unchanged together with that byte.
                            array[populate] = 0xDB;
                            populate++;
                            array[populate] = array[count];
                            populate++;
                        }
                        strip = false;
                    }
                    else
                    {
                        array[populate] = array[count];
                        populate++;
                    }
                }
            }
            // now trim the array
            byte[] retArray = new byte[populate];
            // Only the first populate bytes are copied. If the input ends in a single 0xDB, that
            // byte is dropped.
            for (count = 0; count < retArray.Length; count++) retArray[count] = array[count];
            // return
            return retArray;
        }

        /// <summary>
        /// Pads the byte array bounds the array with c0 characters.
        /// Since ICD 1.30
        /// </summary>
        /// <param name="array"> Array to be bounded</param>
        /// <returns> Returns an array whose contents are bounded in c0 </returns>
        private byte[] padArray(byte[] array)
        {
            byte[] retData = new byte[array.Length + 3];
            // The frame is 0xC0, then a 0x00 byte, then the payload, then 0xC0, so it is 3 bytes
            // longer than the payload.
            retData[0] = 0xC0;
            retData[1] = 0x00;
            int count = 0;
            int j = 2;
            for (; count < array.Length; count++, j++) retData[j] = array[count];
            retData[j] = 0xC0;
            return retData;
        }

        /// <summary>
        /// Trims c0 from the front and end of a byte array.
        /// Since ICD 1.30.
        /// </summary>
        /// <param name="array">Array to be trimmed </param>
        /// <returns> Returns an array whose contents are stripped of leading and trailing c0 values</returns>
        private byte[] trimArray(byte[] array)
        {
            // Reading index 1 assumes at least two bytes. A frame shorter than 3 bytes makes the
            // new array have negative length and throw.
            if (array[0] != 0xC0) return null;
            // Byte 1 must be 0x00 or 0x10. These are the only two values accepted after the
            // leading 0xC0.
            if (array[1] != 0x00 && array[1] != 0x10) return null;
            if (array[array.Length - 1] != 0xC0) return null;
            // if the array is of an allowable size, trim
            byte[] retData = new byte[array.Length - 3];
            for (int count = 0, j = 2; count < retData.Length; count++, j++) retData[count] = array[j];
            return retData;
        }

        /// <summary>
        /// This function takes two chars as input, interprets the values of each
        /// character as individual hex nibbles, then char is converted such that
        /// char1 is the upper nibble and char2 is the lower nibble.
        /// </summary>
        /// <param name="c1"> Upper nibble </param>
        /// <param name="c2"> Lower nibble </param>
        /// <returns> A byte with the new values </returns>

        private byte HexByteFromChars(char c1, char c2)
        {
            // This throws FormatException if either character is not a hex digit.
            return (byte)Int32.Parse(c1.ToString() + c2.ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);
        }

        /// <summary>
        /// This function takes a byte array as input, the array is formatted to 
        /// contain the c0 character on each end, then escapes internal characters
        /// that are c0. The formatted byte array is returned.
        /// </summary>
        /// <param name="data"> Byte array that is to be formatted </param>
        public byte[] Format(byte[] data)
        {
            if (data == null) return null;
            // Stuffing has to happen before padding, so the added 0xC0 bounds are not escaped
            // themselves.
            return padArray(byteStuff(data));
        }

        /// <summary>
        /// This function takes a byte array as input and appends the array to the 
        /// incoming receive buffer. If the current array is not allocated space the
        /// fuction will allocate the space and add the new array to it. Based upon the 
        /// fuctionality of the receive buffer, the array is appended in the proper order (i.e. oldest to
        /// newest ).
        /// </summary>
        /// <param name="data"> Array to be stored in the receive array </param>
        public void concatToIArray(byte[] data)
        {
            // first see if iArray has data in it
            if (iArray == null)
            {
                // The caller's array is stored directly, not copied. Later changes to it, such as
                // the in-place strip, affect the buffer.
                iArray = data;
            }
            else
            {
                // grow the array
                byte[] newArray = new byte[iArray.Length + data.Length];
                // write the old data
                int i = 0;
                for (; i < iArray.Length; i++) newArray[i] = iArray[i];
                // write the new data
                for (int j = 0; j < data.Length; j++, i++) newArray[i] = data[j];
                // store the new array
                iArray = newArray;
            }
        }

        /// <summary>
        /// This function returns the incomming receive buffer.
        /// </summary>
        /// <returns> Returns the current array of received data </returns>
        public byte[] getIArray()
        {
            return iArray;
        }

        /// <summary>
        /// This function determines if the current byte array is ready to be without dropping any
        /// bytes. *1.30 - true if starts with c0 ends with 
        /// * and is formatted to ICD 1.30
        /// </summary>
        /// <param name="data"> Array tested to determine readiness to be unformatted</param>
        /// <returns> Returns true if data is ready to be unformatted</returns>
        public bool IsReadyToUnformat(byte[] data)
        {
            // This throws on an empty array and needs at least two bytes. The checks are the same
            // as in trimArray.
            if (data[0] != 0xC0) return false;

            if (data[1] != 0x00 && data[1] != 0x10) return false;

            if (data[data.Length - 1] != 0xC0) return false;

            return true;
        }

        /// <summary>
        /// This function takes a byte array as input and trims the c0 on each end of the byte
        /// array. The escape characters are removed via the strip() function. If the assumptions about the
        /// arrays and c0's are not correct the array is not unformatted. 
        /// Since ICD 1.30.
        /// </summary>
        /// <param name="data"> An array whose c0's are to be removed and escape characters are
        /// to be replaced with their correct value</param>
        /// <returns> The unformatted array </returns>
        public byte[] Unformat(byte[] data)
        {
            // The frame passed in is decoded, whether or not it came from the receive buffer.
            if (data == null) return null;
            // array can be assumed to be nonzero because beginning of array != 0xC0
            data = trimArray(data);
            // check return value
            if (data == null) return null;
            // The buffer is cleared only after a valid frame, so bad data stays and later bytes
            // keep being appended to it.
            iArray = null;
            return byteStrip(data);
        }
        /// <summary>
        /// This function transforms a String into a byte array based on each two characters.
        /// </summary>
        /// <param name="str"> Input string </param>
        /// <returns> A byte array which was created using the data from the input string </returns>
        public byte[] StringToByteArray(string str)
        {
            if (str.Length % 2 == 1)
            {
                // An odd-length string gets a leading zero, so "ABC" is read as 0x0A 0xBC.
                str = "0" + str;
            }

            byte[] tmp = new byte[str.Length / 2];

            for (int i = 0, str_idx = 0; i < tmp.Length; i++)
                tmp[i] = HexByteFromChars(str[str_idx++],
                    str[str_idx++]
                    );

            return tmp;
        }
        /// <summary>
        /// This function takes a byte array as input and returns a string containing the hex
        /// characters of the respecitve characters in the byte array.
        /// </summary>
        /// <param name="array"> Byte array to be converted to a string </param>
        /// <returns> String of the hex characters which represents the byte array </returns>
        public string ByteArrayToString(byte[] array)
        {
            if (array == null) return "Null Array";
            else if (array.Length == 0) return "Empty Array";
            string holder = "";
            // Repeated string concatenation is quadratic in the length of the array.
            for (int i = 0; i < array.Length; i++) holder += String.Format("{0:X2}", array[i]);
            return holder;
        }
    }
}
