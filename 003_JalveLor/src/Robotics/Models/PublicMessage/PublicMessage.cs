/*
 * Turns a raw message with an optional "[E13]" or "[T12]" style prefix, plus a description string,
 * into a PublicMessage or a subclass that carries a typed description. Parse strips the prefix
 * into a message type and a numeric code. When a description is present, it picks a Create method
 * by type and code; each JSON-based Create method returns null when deserialization fails. A null
 * result drops through to a JSON string-list attempt and then to a plain-text description, so a
 * non-empty description always yields a typed, list or text subclass.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace JalveLor.Robotics.Models.PublicMessage
{
    public class PublicMessage
    {
        /// <summary>
        /// Anchored at the start and case-sensitive: one uppercase T or E, then digits, all in
        /// square brackets. Group 1 is the letter and group 2 the digits.
        /// </summary>
        private const string FormalMessagePattern = @"^\[([TE]{1})(\d+)\]";

        public PublicMessage(string message, PublicMessageType type, int messageCode, bool successful)
        {
            Message = message;
            MessageCode = messageCode;
            Type = type;
            SuccessFul = successful;
        }

        public PublicMessageType Type { get; set; }

        public int MessageCode { get; set; }

        public string Message { get; set; }

        public bool SuccessFul { get; set; }

        /// <summary>
        /// For type Error and code 2 this gives "PublicMessage_Error2"; an unprefixed message gives
        /// "PublicMessage_Unknown0".
        /// </summary>
        public string Id => $"PublicMessage_{Type}{MessageCode}";

        /// <summary>
        /// Falls back in order: typed subclass for known codes, then a JSON string list, then the
        /// raw description. Known codes whose description fails to deserialize fall back the same
        /// way.
        /// </summary>
        public static PublicMessage Parse(string message, string description, bool successful)
        {
            // Example: "[E2] Node gone" becomes "Node gone" with type Error and code 2. Text
            // without a prefix stays as it is apart from trimming.
            var parsedMessage = Regex.Replace(message, FormalMessagePattern, string.Empty).Trim();
            var messageType = GetPublicMessageType(message);
            var messageCode = GetMessageCode(message);
            var publicMessage = new PublicMessage(parsedMessage, messageType, messageCode, successful);

            // A null or empty description yields the plain base type and skips every typed and
            // fallback branch.
            if (string.IsNullOrEmpty(description)) return publicMessage;

            PublicMessage typedMessage = null;
            switch (messageType)
            {
                case PublicMessageType.Error:
                    switch (messageCode)
                    {
                        case 1:
                            typedMessage = CreateBoardsMissingError(publicMessage, description);
                            break;
                        case 2:
                            typedMessage = CreateNodeMissingError(publicMessage, description);
                            break;
                        case 7:
                            typedMessage = CreateUnableToDetermineFirmware(publicMessage, description);
                            break;
                        case 9:
                            typedMessage = CreateFailedToLoginError(publicMessage, description);
                            break;
                        case 13:
                            // Code 13 returns at once because its Create method never yields null.
                            // A description that matches no enum member becomes the enum's default
                            // value instead of reaching the string fallbacks.
                            return CreateInstallationFailedError(publicMessage, description);
                    }

                    break;
                case PublicMessageType.Test:
                    switch (messageCode)
                    {
                        case 12:
                            typedMessage = CreateSoftwarePackageOnTargetTest(publicMessage, description);
                            break;
                    }

                    break;
            }

            if (typedMessage != null) return typedMessage;

            // Reached for unknown types, unknown codes, message types without a switch entry and
            // known codes whose description could not be read.
            var (parsed, messageStringList) = TryParseToPublicMessageStringList(publicMessage, description);
            if (parsed) return messageStringList;

            return new PublicMessageStringDescription(publicMessage, description);
        }

        /// <summary>
        /// True only when the text starts with the bracketed letter-and-digits prefix.
        /// </summary>
        public static bool IsAFormalMessage(string message)
        {
            return Regex.IsMatch(message, FormalMessagePattern);
        }

        private static (bool, PublicMessageStringListDescription) TryParseToPublicMessageStringList(
            PublicMessage publicMessage, string description)
        {
            try
            {
                // Any JSON that is not an array of strings throws here and becomes a false flag,
                // which sends Parse on to the plain-text result.
                var parsedDescription = JsonConvert.DeserializeObject<List<string>>(description);
                return (true, new PublicMessageStringListDescription(publicMessage, parsedDescription));
            }
            catch (Exception)
            {
                return (false, null);
            }
        }

        /// <summary>
        /// Like the other JSON Create methods, this swallows every deserialization exception and
        /// returns null so that Parse moves on to its fallbacks.
        /// </summary>
        private static PublicMessageBoardsMissing CreateBoardsMissingError(PublicMessage publicMessage,
            string description)
        {
            try
            {
                var newDescription = JsonConvert.DeserializeObject<List<BoardMissingInformation>>(description);
                return new PublicMessageBoardsMissing(publicMessage, newDescription);
            }
            catch (Exception)
            {
            }

            return null;
        }

        private static PublicMessageNodesMissing CreateNodeMissingError(PublicMessage publicMessage, string description)
        {
            try
            {
                var newDescription = JsonConvert.DeserializeObject<List<NodeMissingInformation>>(description);
                return new PublicMessageNodesMissing(publicMessage, newDescription);
            }
            catch (Exception)
            {
            }

            return null;
        }

        private static PublicMessageUnableToDetermineFirmware CreateUnableToDetermineFirmware(
            PublicMessage publicMessage, string description)
        {
            try
            {
                var newDescription = JsonConvert.DeserializeObject<UnableToDetermineFirmwareDescription>(description);
                return new PublicMessageUnableToDetermineFirmware(publicMessage, newDescription);
            }
            catch (Exception)
            {
            }

            return null;
        }

        private static PublicMessageFailedToLogin CreateFailedToLoginError(
            PublicMessage publicMessage, string description)
        {
            try
            {
                var newDescription =
                    JsonConvert.DeserializeObject<PublicMessageFailedToLoginDescription>(description);
                return new PublicMessageFailedToLogin(publicMessage, newDescription);
            }
            catch (Exception)
            {
            }

            return null;
        }

        private static PublicMessageInstallationFailed CreateInstallationFailedError(
            PublicMessage publicMessage, string description)
        {
            var installationResult = ToEnum<InstallationResult>(description);

            return new PublicMessageInstallationFailed(publicMessage, installationResult);
        }

        private static PublicMessageSoftwarePackageOnTarget CreateSoftwarePackageOnTargetTest(
            PublicMessage publicMessage, string description)
        {
            try
            {
                var newDescription =
                    JsonConvert.DeserializeObject<PublicMessageSoftwarePackageOnTargetDescription>(description);
                return new PublicMessageSoftwarePackageOnTarget(publicMessage, newDescription);
            }
            catch (Exception)
            {
            }

            return null;
        }


        private static PublicMessageType GetPublicMessageType(string message)
        {
            var regex = new Regex(FormalMessagePattern);
            var result = regex.Match(message);

            if (result.Success)
            {
                // The pattern admits only uppercase T or E, so lower-casing just maps the match
                // onto the two cases; a message with no match gives Unknown.
                switch (result.Groups[1].Value.ToLower())
                {
                    case "e":
                        return PublicMessageType.Error;
                    case "t":
                        return PublicMessageType.Test;
                }
            }


            return PublicMessageType.Unknown;
        }

        private static int GetMessageCode(string message)
        {
            var regex = new Regex(FormalMessagePattern);
            var result = regex.Match(message);

            // An unprefixed message gets code 0.
            if (!result.Success) return 0;

            // TryParse leaves 0 when the digits overflow an int, so "[E99999999999]" also yields
            // code 0.
            int.TryParse(result.Groups[2].Value, out var messageCode);

            return messageCode;
        }

        /// <summary>
        /// Resolves a string to an enum member in two steps. It first matches a member name, or
        /// numeric text, through Enum.TryParse. It then compares the string, ignoring case, with
        /// each member's EnumMember value. It returns default(T) when neither step matches.
        /// </summary>
        private static T ToEnum<T>(string value) where T : struct
        {
            var enumType = typeof(T);

            if (Enum.TryParse(value, out T result)) return result;

            var enumMemberNames = Enum.GetNames(enumType);

            // Single throws unless the member carries exactly one EnumMember attribute, so every
            // member this loop reaches needs one.
            foreach (var enumMemberName in enumMemberNames)
            if (string.Equals(((EnumMemberAttribute[])enumType.GetField(enumMemberName)
                       .GetCustomAttributes(typeof(EnumMemberAttribute), true)).Single().Value, value, StringComparison.InvariantCultureIgnoreCase))
                    return (T)Enum.Parse(enumType, enumMemberName);

            return default(T);
        }
    }
}
