using System;

namespace DiscardLayers
{
    public class uniquenumber
    {
        #region constructors
        public uniquenumber()
        {
        }
        #endregion constructors




        /// <summary>
        /// Default function to create uniqu number
        /// </summary>
        /// <returns></returns>
        public string GetUniqueNumber()
        {

            return GetUniqueNumber(21,null);
        }//public string GetUniqueNumber()

        /// <summary>
        /// To create uniq no of the given length
        /// </summary>
        /// <param name="int_totalchar"></param>
        /// <returns></returns>
        public string GetUniqueNumber(Int32 int_totalchar)
        {
            return GetUniqueNumber(int_totalchar, null);
        }//public string GetUniqueNumber()

        /// <summary>
        /// To create uniq no of the given length
        /// </summary>
        /// <param name="int_totalchar"></param>
        /// <returns></returns>
        public string GetUniqueNumber(Int32 int_totalchar,ServiceDb obj_db)
        {
            
            // Seeded from the clock, so two instances created within the same tick share a seed
            // and produce the same sequence; the shared incrementor added below, taken atomically,
            // is what still tells such calls apart.
            Random random = new Random((int)DateTime.Now.Ticks + DateTime.Now.Millisecond);
            String ts1 = DateTime.Now.ToString("ddMMyyyyHHmmssfff");
                       

            // Appending 100000 concatenates the digits "100000" to the text rather than adding
            // numerically, e.g. 42 becomes "42100000". Math.Abs gives a negative result for
            // int.MinValue, and 10 * random.Next() can overflow.
            string second6 = (Math.Abs(10 * random.Next()) + System.Threading.Interlocked.Increment(ref incrementor)).ToString() + 100000;

            random = null;

            // The timestamp is day-first, so the base-36 prefix does not sort in time order across
            // days or months.
            string resultvalue = Convertion(10, 36, ts1) + Convertion(10, 36, second6);


            // The counter is static and shared by every instance.
            if (incrementor >= int.MaxValue)
            {
                incrementor = 0;
            }
            
          int  difference = resultvalue.Length;
          // Negative when the time and random parts already exceed the requested length; the
          // padding helpers then return nothing and the result is cut below.
          int int_difference = int_totalchar - difference;


          if (obj_db == null)
          {
              string createramdom = createramdomnumber(int_difference);
              resultvalue = createramdom + resultvalue;

          }
          else
          {
              string dbsequenceno = CreateSequenceNumber(int_difference, obj_db);
              resultvalue = dbsequenceno + resultvalue;
          }


          // Padding is prepended, so cutting to length drops the trailing characters of the
          // time-based part.
          if (resultvalue.Length > int_totalchar)
          {
              resultvalue = resultvalue.Substring(0, int_totalchar);
          }

            return resultvalue;

        }//public string GetUniqueNumber()

        //For checking existing sequence number
        private string CreateSequenceNumber(int int_difference, ServiceDb obj_db)
        {
            string dbsequenceno = createdbsequencenumber(int_difference, obj_db);

            // An empty database result falls back to random padding of the same length.
            if (dbsequenceno == "" || dbsequenceno == null)
            {
                dbsequenceno = createramdomnumber(int_difference);
            }

            return dbsequenceno;
        }//private string CreateSequenceNumber(int int_difference, ServiceDb obj_db)


        private string createdbsequencenumber(int int_difference, ServiceDb obj_db)
        {

           
            string sequenceno = "";
            string sp_output = "";

            if (obj_db != null)
            {

                    // The sequence comes from the caller's database. Only column 0 of the first
                    // row is read; a failed call leaves sp_output empty and makes this method
                    // return "".
                    obj_db.GetSingleValue("exec portal_getsequenceno", 0, out sp_output);
          

                

                if (sp_output != "" && sp_output != null)
                {
                    sequenceno = Convertion(10, 36, sp_output);

                    int count = int_difference - sequenceno.Length;

                    // Zero-pads on the left up to int_difference, e.g. a base-36 value "1Z" with a
                    // difference of 4 becomes "001Z". A longer value is kept whole.
                    if (count > 0)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            sequenceno = "0" + sequenceno;
                        }
                    }

                }

            }

            return sequenceno;
        }//private string createdbsequencenumber(int int_difference, ServiceDb obj_db)

        /// <summary>
        /// to create random characters of the given length
        /// </summary>
        ///
        /// <returns></returns>
        private string createramdomnumber(int int_difference)
        {
            string random = "";

            Int32 i = int_difference;

                      
            if (int_difference > 0)
            {
                int ticksNumber=(int)DateTime.Now.Ticks;
                Random random2 = new Random(ticksNumber - DateTime.Now.Millisecond);
                while (i > 0)
                {
                    string randno = "";

                    // The range bounds the digit count of each chunk: Next(3,105) yields 3..104,
                    // which is one or two base-36 digits, so the loop always makes progress.
                    if (i > 2)
                    {
                        randno = getrandomnumber(3, 105, random2);
                    }
                    else if (i > 1)
                    {

                        randno = getrandomnumber(3, 70, random2);
                    }
                    else
                    {
                        // 3..34 is always a single base-36 digit, so the last slot is never
                        // overfilled.
                        randno = getrandomnumber(3, 35, random2);
                    }


                    random = randno + random;
                    // Remaining length is recomputed from the built string because each chunk may
                    // add one or two characters. Two-digit chunks can still overshoot by one, and
                    // the caller trims.
                    i = int_difference - random.Length;
                }

                random2 = null;
            }
            return random;

        }//private string createramdomnumber(int int_difference)

        public string getrandomnumber(int int_min, int int_max,Random random)
        {
            string no = "";
            Int32 num;

           
            // The upper bound is exclusive for Random.Next.
            num =  random.Next(int_min, int_max);
            no = Convertion(10, 36, num.ToString());
            return no;
        }//public string getrandomnumber(int int_min, int int_max)


        /// <summary>
        /// converts an integer to base 36, left padded with zeros to the given length.
        /// </summary>
        /// <param name="long_number"></param>
        /// <param name="int_length"></param>
        /// <returns></returns>
        public string convert(Int64 long_number, int int_length)
        {

            string str_convertnumber = "";




            str_convertnumber = Convertion(10, 36, long_number.ToString());
            int int_tmpstrlength = str_convertnumber.Length;
            // Padding only lengthens; a value longer than int_length is returned unchanged.
            if (int_length - int_tmpstrlength > 0)
            {
                for (int i = 0; i < int_length - int_tmpstrlength; i++)
                {
                    str_convertnumber = "0" + str_convertnumber;
                }
            }

            return str_convertnumber;
        }

        /// <summary>
        /// Convert the from bas to s to base "to" 
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        private string Convertion(int from, int to, string s)
        {
            // Returns "" for empty input, a base out of range, or any digit invalid for the source
            // base; callers treat "" as failure.
            if (string.IsNullOrEmpty(s)) return "";

            s = s.ToUpper();
            if (from < 2 || from > 36 || to < 2 || to > 36) return "";

            int lenTo = s.Length;
            int[] digitTo = new int[lenTo];

            int ikk = 0;
            for (int jkk = (s.Length - 1); jkk >= 0; jkk--)
            {
                if ((s[jkk] >= '0') && (s[jkk] <= '9'))
                    digitTo[ikk++] = s[jkk] - '0';
                else if ((s[jkk] >= 'A') && (s[jkk] <= 'Z'))
                    digitTo[ikk++] = 10 + s[jkk] - 'A';
                else
                    return "";
            }

            foreach (int charCheck in digitTo)
            {
                if (charCheck >= from)
                    return "";
            }

            // Output digit slots sized from the input length and base ratio; the extra 10 slots
            // absorb carries that run past len.
            int len = s.Length * ((from / to) + 1);

            int[] res = new int[len + 10];
            int[] curval = new int[len + 10];

            curval[0] = 1;

            for (int j = 0; j < lenTo; j++)
            {
                for (int k = 0; k < len; k++)
                {
                    // res accumulates digit times the current place value, both held as base-"to"
                    // digit arrays, so no native integer can overflow however long the input.
                    res[k] += curval[k] * digitTo[j];
                    int valRes = res[k];

                    int val2 = 0;
                    int k2 = k;
                    // Propagates carry upward until the slot fits in one base-"to" digit.
                    do
                    {
                        val2 = valRes / to;
                        res[k2] = valRes - (val2 * to);
                        k2++;
                        res[k2] += val2;
                        valRes = res[k2];
                    } while (valRes >= to);
                }

                // Advances the place value to the next power of the source base.
                for (int k = 0; k < len; k++)
                    curval[k] *= from;

                for (int k = 0; k < len; k++)
                {
                    int valCurVal = curval[k];
                    int val2 = 0;
                    int k2 = k;
                    do
                    {
                        val2 = valCurVal / to;
                        curval[k2] = valCurVal - (val2 * to);
                        k2++;
                        curval[k2] += val2;
                        valCurVal = curval[k2];
                    } while (valCurVal >= to);
                }
            }

            string res2 = string.Empty;
            bool bStart = false;
            for (int k = len; k >= 0; k--)
            {
                if (res[k] != 0)
                    bStart = true;
                if (!bStart) continue;
                if (res[k] < 10)
                    res2 += (char)(res[k] + '0');
                else
                    res2 += (char)(res[k] + 'A' - 10);
            }
            // An all-zero value yields "0" instead of "".
            if (string.IsNullOrEmpty(res2)) return "0";
            return res2;
        }

        private static int incrementor = 0;
    }//public class uniquenumber
}
