/*
 * RandomGen extends Random with helpers for booleans, dates, ranged doubles, fake email addresses,
 * half-hour meeting slots, byte arrays and in-place shuffles, all served through one shared
 * instance. The static constructor derives a seed from the clock; Rand builds the instance from
 * that seed on first use, and setting Seed discards it so the next Rand access reseeds. NextDate
 * and NextMeetingSlot both build on NextDateTime.
 */
using System;
using System.Text;

namespace Microsoft.MobileDevices.Utils
{

    public class RandomGen : Random
    {
        /// <summary>
        /// The seed is read at construction, so an instance keeps whatever seed was current when
        /// Rand created it.
        /// </summary>
        private RandomGen() : base(sysSeed) { }
        
        static RandomGen rand;        
        
        public static RandomGen Rand
        {

            get
            {
                if (rand == null)
                {
                    rand = new RandomGen();
                }
                return rand;               
            }
            
        }

        static RandomGen()
        {
            sysSeed = unchecked((int)(DateTime.Now.Ticks % Int32.MaxValue));
        }

        public bool NextBool()
        {
            int val = Next(0, 2);
            // The upper bound of Next is exclusive, so val is 0 or 1.
            return (val == 1) ? true : false;
        }

        public DateTime NextDate(DateTime min, DateTime max)
        {        
            DateTime randDate = NextDateTime(min, max);            
            // Drops the time of day, leaving midnight of the drawn day.
            randDate = randDate.Date;
            return randDate;
        }

        public DateTime NextDateTime(DateTime min, DateTime max)
        {
            DateTime rtDate;
            
            // The tick span is split into a root-by-root grid so each draw fits Next's int
            // argument; x*root+y stays below root², which does not exceed the span. Example: span
            // 100 ticks gives root 10, x and y in 0..9, result 0..99.
            long ticks = max.Ticks - min.Ticks;
            double d = (double)ticks;
            int root = 0;
            
            root = (int) Math.Sqrt(d);
            
            int x = Next(root);            
            int y = Next(root);            
            long result = (long)x * root + y;
            TimeSpan ts = new TimeSpan(result);                                   
            rtDate = min.Add(ts);
            return rtDate;        }
        
        public double NextDouble(int min, int max)
        {
            return GetRandomDouble(min, max);
        }

        double GetRandomDouble(int min, int max)
        {
            double r = NextDouble();
            // Scales [0,1) onto [min,max): min 2, max 5, r 0.5 gives 3*0.5+2 = 3.5.
            return (((max - min) * r) + min);
        }

        const string c_emailAddrChars = "1234567890qwertyuiopasdfghjklzxcvbnm";        
                
        public string NextEmailAddress()
        {
            // Local part is 3–11 characters and domain 5–14, drawn from the 36 lowercase letters
            // and digits.
            int cSize = Next(3, 12);
            int dSize = Next(5, 15);
                        
            StringBuilder buffer_1 = new StringBuilder(cSize);
            for (int i = 0; i < cSize; i++)
                buffer_1.Append(c_emailAddrChars[Next(0, c_emailAddrChars.Length)]);

            StringBuilder buffer_2 = new StringBuilder(dSize);
            for (int i = 0; i < dSize; i++)
                buffer_2.Append(c_emailAddrChars[Next(0, c_emailAddrChars.Length)]);

            string addrRtn = buffer_1.ToString() + "@" + buffer_2.ToString() + ".com";   

            return addrRtn;            
        }        

        public void NextMeetingSlot(DateTime dtMin, DateTime dtMax, int duration, out DateTime dtStart, out DateTime dtEnd)
        {
            //get a random date
            DateTime rndTime = NextDateTime(dtMin, dtMax);            
         
            //if we are past the 30 min mark, set us to the next half our boundary        
            int min_of_hour = (rndTime.Minute > 30) ? 0 : 30;     
            // Minutes above 30 roll to the next hour at :00; otherwise the slot is :30 of the same
            // hour. Example: 10:45 becomes 11:00, 10:20 and 10:30 become 10:30.
            int hr = ((min_of_hour >= 30) ? 0 : 1);                        
            hr = rndTime.Hour + hr;
            
            //check if we are past midnight
            if (hr == 24)
            { 
                // 23:50 rounds to hour 24, so the hour wraps to 0 and the day advances.
                hr = 0; 
                rndTime = rndTime.AddDays(1);            
            }

            //Create a half hour time boundary
            DateTime dt = new DateTime(rndTime.Year, rndTime.Month, rndTime.Day, hr, min_of_hour, 0);            
            dtStart = dt;            
            dtEnd = dtStart.AddMinutes(duration);                                   
        }
        
        public byte[] NextBytes(int length)
        {
            byte[] b = null;
            if (length < 0) throw new ArgumentException("byte array length cannot be negative");
            // Zero length returns null, not an empty array.
            if (length > 0)
            {
                b = new byte[length];
                NextBytes(b);                           
            }
            return b;            
        }                                

        public void Shuffle(object[] list)
        {
            int x = list.Length;
            for (int i = 0; i < x; i++)
            {
                // Next(i, x) can return i itself, so an element may stay in place.
                int iteration = Next(i, x);
                object tempHold = list[iteration];
                list[iteration] = list[i];
                list[i] = tempHold;
            }
        }
        
        static int sysSeed;
        
        public static int Seed
        {
            get { return sysSeed; }
            set
            {
                sysSeed = value;
                // References already taken from Rand keep their old sequence; only later Rand
                // reads see the new seed.
                rand = null;
            }
        }
    }
}
