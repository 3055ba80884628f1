using System;

namespace PantheonSync.Common.Configuration
{
    public static class DefaultSynchronizationValues
    {
        // Where a device that never finished a cycle starts synchronizing from.
        public static readonly DateTime SYNCHRONIZATION_START_TIME = new DateTime(1900, 1, 1);
    }
}
