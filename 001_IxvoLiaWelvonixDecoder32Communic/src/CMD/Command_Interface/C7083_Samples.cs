/*
 * Turns a buffer of 32-bit signed integers into scaled sample values, each with a running mean and
 * standard deviation. Parse stores the raw buffer and builds three parallel lists of equal length.
 * UpdateScaling changes the rounding precision and rebuilds the lists from that stored buffer, so
 * it changes results only after Parse has stored data. Values combines the three lists, index by
 * index, into C7083_Sample objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenbeRen;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    /// <summary>
    /// One entry of Values: the scaled sample, the mean of it and all earlier samples, and the
    /// standard deviation of that same set.
    /// </summary>
    public class C7083_Sample
    {
        public double Value;
        public double Mean;
        public double Sigma;
    }

    public class C7083_Samples : STM32_Parameter_Base
    {
        /// <summary>
        /// Last buffer given to Parse. It is kept so UpdateScaling can recompute, and GetBytes
        /// returns it unchanged.
        /// </summary>
        private byte[] RawData;

        private List<double> _values = new List<double>();
        private List<double> _mean = new List<double>();
        private List<double> _sigma = new List<double>();

        /// <summary>
        /// Divisor for each raw integer: a raw 150000 becomes 1.5.
        /// </summary>
        private double _scalingFactor = 100000;

        /// <summary>
        /// Decimal places used when rounding sigma. Values and means are never rounded.
        /// </summary>
        private int roundPrecision = 5;

        private object _scalingFactorLock = new object();
        public double ScalingFactor
        {
            get { return _scalingFactor; }
            // Only the setter takes the lock. A new factor applies from the next Parse or
            // UpdateScaling, and the existing lists keep the old scaling.
            private set { lock(_scalingFactorLock) { _scalingFactor = value; } }
        }

        public void UpdateScalingFactor(double Scalingfactor)
        {
            ScalingFactor = Scalingfactor;
        }

        public void UpdateScaling(byte Resolution, byte unit)
        {
            // When unit is 0, Resolution 1, 2 and anything else give 5, 4 and 3 places. Any other
            // unit gives 7, 6 and 5 places.
            if(unit == 0)
            switch (Resolution)
            {
                case 1: roundPrecision = 5;
                    break;
                case 2: roundPrecision = 4;
                    break;
                default: roundPrecision = 3;
                    break;
            }
            else switch (Resolution)
            {
                case 1: roundPrecision = 7;
                    break;
                case 2: roundPrecision = 6;
                    break;
                default: roundPrecision = 5;
                    break;
            }

            // Without a prior Parse only the precision changes and the lists stay as they are.
            if (RawData == null) return;
            try
            {
                // Whole 4-byte words only. With 10 bytes, 2 values are made from the first 8 and
                // the 2 trailing bytes are ignored.
                Int32[] ValueBuffer = new Int32[RawData.Count() / 4];
                // Buffer.BlockCopy reads each int in host byte order. On a little-endian host the
                // bytes 10 27 00 00 (hex) give 10000, which is 0.1 at the default factor.
                Buffer.BlockCopy(RawData, 0, ValueBuffer, 0, ValueBuffer.Length * 4);
                _values = new List<double>();
                _sigma = new List<double>();
                _mean = new List<double>();
                for (int i = 0; i < ValueBuffer.Count(); i++)
                {
                    double mean = 0;
                    double sigma=0;
                    double sum = 0;

                    _values.Add((double)ValueBuffer[i] / ScalingFactor);
                    // Mean of every value added so far, not a moving window.
                    mean = _values.Average();
                    if (_values.Count() > 2)
                    {
                        _mean.Add(_values.Average());
                        for (int j = 0; j < _values.Count(); j++)
                        {
                            sum += Math.Pow(_values[j] - mean, 2);
                        }
                        // Sample standard deviation with n-1 as divisor. For values 1, 2, 3 the
                        // mean is 2, the squared deviations sum to 2, and sigma = sqrt(2/2) = 1.
                        sigma = Math.Round(Math.Sqrt(sum / (_values.Count() - 1)), roundPrecision);
                        _sigma.Add(sigma);
                    }
                    else
                    {
                        _mean.Add(mean);
                        // With only one or two values sigma is reported as 0.
                        _sigma.Add(0);
                    }

                }
            }
            catch (Exception) { }
        }

        public List<C7083_Sample> Values
        {
            get
            {
                // A fresh list of fresh objects is built on every read, so editing it does not
                // touch the stored lists. It is empty until a Parse has produced at least one
                // whole 4-byte value.
                List<C7083_Sample> Samples = new List<C7083_Sample>();
                if (_values.Count > 0)
                {
                    for (int i = 0; i < _values.Count; i++)
                    {
                        C7083_Sample sample = new C7083_Sample();
                        sample.Value = _values[i];
                        sample.Mean = _mean[i];
                        sample.Sigma = _sigma[i];
                        Samples.Add(sample);
                    }
                }
                return Samples;
            }
        }
       
        public override byte[] GetBytes()
        {
            // This is the same array that was passed to Parse, not a copy.
            if (RawData != null) return RawData;

            return new byte[0];
        }

        public override void Parse(byte[] Data)
        {
            // Null keeps the previous lists and RawData.
            if (Data == null) return;
            try
            {
                // Stored before decoding, so a later UpdateScaling works from this buffer.
                RawData = Data;
                Int32[] ValueBuffer = new Int32[RawData.Count() / 4];
                Buffer.BlockCopy(RawData, 0, ValueBuffer, 0, ValueBuffer.Length * 4);
                _values = new List<double>();
                _sigma = new List<double>();
                _mean = new List<double>();
                for (int i = 0; i < ValueBuffer.Count(); i++)
                {
                    double mean = 0;
                    double sigma = 0;
                    double sum = 0;

                    // Same computation as in UpdateScaling, using whatever roundPrecision was last
                    // set.
                    _values.Add((double)ValueBuffer[i] / ScalingFactor);
                    mean = _values.Average();
                    if (_values.Count() > 2)
                    {
                        _mean.Add(_values.Average());
                        for (int j = 0; j < _values.Count(); j++)
                        {
                            sum += Math.Pow(_values[j] - mean, 2);
                        }
                        sigma = Math.Round(Math.Sqrt(sum / (_values.Count() - 1)), roundPrecision);
                        _sigma.Add(sigma);
                    }
                    else
                    {
                        _mean.Add(mean);
                        _sigma.Add(0);
                    }

                }
            }
            catch (Exception) { }
        }
    }
}
