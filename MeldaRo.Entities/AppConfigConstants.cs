/*
 * Holds application settings as plain properties and maps the integers 1 to 4 onto
 * ReportBurstUserType. Nothing here checks the settings, and every string stays null until it is
 * set.
 */
using System;
using System.Collections.Generic;

namespace MeldaRo.Entities
{
    public class AppConfigConstants
    {
        public string pixelPerfectHostName { get; set; }

        public string pixelPerfectMailEndpoint { get; set; }

        public string adminToken { get; set; }

        public string jwtTokenApiUrl { get; set; }

        public string sftpUploadEndpoint { get; set; }
        public string sftpPathPlaceholder { get; set; }
        public string emailSignatureImage { get; set; }

        public string defaultLoggingPath { get; set; }
        public string customLoggingPath { get; set; }

        public string javaPath { get; set; }
        public bool isCloud { get; set; }

    }
    public enum ReportBurstUserType
    {
        TABLEAUUSERS = 1,
        TABLEAUUSERGROUPS = 2,
        EXTERNAL = 3,
        ACTIVEDIRECTORYUSERS = 4
    }

    public static class ReportBurstUserTypeExtensions
    {
        private static readonly Dictionary<int, ReportBurstUserType> UserTypesByValue = new Dictionary<int, ReportBurstUserType>()
    {
        { 1, ReportBurstUserType.TABLEAUUSERS },
        { 2, ReportBurstUserType.TABLEAUUSERGROUPS },
        { 3, ReportBurstUserType.EXTERNAL },
        { 4, ReportBurstUserType.ACTIVEDIRECTORYUSERS }
    };

        /// <summary>
        /// Looks the number up in the map above instead of casting, so unknown values fail at once:
        /// ForValue(2) returns TABLEAUUSERGROUPS, while ForValue(0) or ForValue(5) throws
        /// ArgumentOutOfRangeException. A new enum member must also be added to the map, or
        /// ForValue rejects it.
        /// </summary>
        public static ReportBurstUserType ForValue(int value)
        {
            if (UserTypesByValue.TryGetValue(value, out var userType))
            {
                return userType;
            }

            throw new ArgumentOutOfRangeException(nameof(value), $"Unknown ReportBurstUserType value: {value}");
        }
    }
}
