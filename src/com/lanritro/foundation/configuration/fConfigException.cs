/*
 * Configuration error that only passes its message to fException.
 */
using System;
using com.lanritro.foundation.fbase;

namespace com.lanritro.foundation.configuration {
    public class fConfigException : fException 
    {
        public fConfigException(String message) : base(message) {
        }

    }

}
