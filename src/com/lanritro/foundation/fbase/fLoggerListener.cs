/*
 * Receives log messages as strings through report.
 */
using System;

namespace com.lanritro.foundation.fbase
{
    public interface fLoggerListener
    {
        void report(String msg);
    }
}
