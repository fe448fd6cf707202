namespace QuaviNo
{
    /// <summary>
    /// This class will be used to hold the upper and lower bounds on the data that is being shown within the Telemetry
    /// decoder. These values will be used in the flasher when it sets the upper and lower bounds for the graphes.
    /// </summary>
    class DataRange
    {
        //RSSI#define's
        public const short RSSI_MAX_D = -150;
        /// <summary>
        /// Each range pairs a _D bound with a plain bound, and the _D range is always the wider one
        /// of the two.
        /// </summary>
        public const short RSSI_MIN_D = -30;
        /// <summary>
        /// The RSSI bounds are negative, and the MAX names hold the more negative values.
        /// </summary>
        public const short RSSI_MAX = -105;
        public const short RSSI_MIN = -50;

        //RAAC#define's
        public const double RAAC_MAX_D = 2500;
        public const double RAAC_MIN_D = 500;
        public const double RAAC_MAX = 2000;
        public const double RAAC_MIN = 900;

        //IAVG#define's
        public const double IAVG_MAX_D = 200;
        public const double IAVG_MIN_D = -200;
        public const double IAVG_MAX = 125;
        public const double IAVG_MIN = 50;

        //Volt#define's
        public const double VOLT_MAX_D = 7.0;
        public const double VOLT_MIN_D = 1.36;
        public const double VOLT_MAX = 5.0;
        public const double VOLT_MIN = 3.0;

        //Curr#define's
        public const double CURR_MAX_D = 150;
        public const double CURR_MIN_D = -100;
        public const double CURR_MAX = 100;
        public const double CURR_MIN = -50;

        //Temp#define's
        public const double TEMP_MAX_D = 50;
        public const double TEMP_MIN_D = 0;
        public const double TEMP_MAX = 35;
        public const double TEMP_MIN = 10;

        //SolA#define's
        public const double SOLA_MAX_D = 100;
        public const double SOLA_MIN_D = 0;
        public const double SOLA_MAX = 100;
        public const double SOLA_MIN = 5;

        //3.3VCurr#define's
        public const double CUR3_MAX_D = 150;
        public const double CUR3_MIN_D = 0;
        public const double CUR3_MAX = 100;
        public const double CUR3_MIN = 60;

        //5VCurr#define's
        public const double CUR5_MAX_D = 60;
        public const double CUR5_MIN_D = 0;
        public const double CUR5_MAX = 40;
        public const double CUR5_MIN = 5;

        //3.3VVolt#define's
        public const double VOL3_MAX_D = 3.6;
        public const double VOL3_MIN_D = 2.7;
        public const double VOL3_MAX = 3.4;
        public const double VOL3_MIN = 3.2;

        //5VVolt#define's
        public const double VOL5_MAX_D = 5.8;
        public const double VOL5_MIN_D = 4.3;
        public const double VOL5_MAX = 5.1;
        public const double VOL5_MIN = 4.9;
    }
}
