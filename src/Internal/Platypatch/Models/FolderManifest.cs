/*
 * Parses a line-based folder manifest into a repository name, a hash algorithm name and an array
 * of typed file entries. The constructor keeps the remote path, version and raw text, then parses
 * at once, so a malformed manifest makes construction throw PlatypatchException. Lines are split
 * on '\n' and blank lines are skipped. "Name:" and "Hash:" lines set single values, and each other
 * line is read as a comma-separated entry whose fields are checked one by one.
 */
using PRILALIO.SDK.Contracts.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    internal class FolderManifest
    {
        private const string NamePrefix = "Name:";
        private const string HashPrefix = "Hash:";

        public string RepoName { get; private set; }
        public string HashAlgorithm { get; private set; }
        public ManifestFileEntry[] FileEntries { get; private set; }

        public string RemoteFolderPath { get; }
        public string Version { get; }
        public string RawContents { get; }

        public FolderManifest(string remoteFolderPath, string contents, string version)
        {
            RemoteFolderPath = remoteFolderPath;
            Version = version;
            RawContents = contents;

            ParseContent(contents);
        }

        private void ParseContent(string contents)
        {
            var fileEntries = new List<ManifestFileEntry>();

            // Only '\n' splits lines, so text with CRLF endings keeps a trailing '\r' on each
            // line.
            var lines = contents.Split('\n');
            foreach (var line in lines)
            {
                if (string.IsNullOrEmpty(line))
                    continue;

                // A later "Name:" or "Hash:" line overwrites an earlier one, and any line without
                // these prefixes is treated as a file entry.
                if (line.StartsWith(NamePrefix))
                {
                    RepoName = ParseValueLine(line);
                    continue;
                }

                if (line.StartsWith(HashPrefix))
                {
                    HashAlgorithm = ParseValueLine(line);
                    continue;
                }

                fileEntries.Add(ParseEntryLine(line));
            }

            FileEntries = fileEntries.ToArray();
        }

        /// <summary>
        /// Returns the text after the first colon, trimmed, so "Name:  core " yields "core"; an
        /// empty value throws.
        /// </summary>
        private string ParseValueLine(string line)
        {
            var indexOfLastColon = line.IndexOf(':');
            var value = line.Substring(indexOfLastColon + 1).Trim();

            if (string.IsNullOrEmpty(value))
                throw new PlatypatchException($"Missing value after parsing key value line '{line}'");

            return value;
        }

        private ManifestFileEntry ParseEntryLine(string line)
        {
            // Each match is one field: the inside of a double-quoted field that is followed by a
            // comma or the end of the line, or an unquoted run with no commas or quotes. Empty
            // fields produce empty matches, which the field checks below reject.
            const string commaSeparatedRegexPattern = "((?<=\")[^\"]*(?=\"(,|$)+)|(?<=,|^)[^,\"]*(?=,|$))";
            var regex = new Regex(commaSeparatedRegexPattern);
            var matches = regex.Matches(line.Trim());

            // Path, size, hash and flags are required in that order; for example
            // "a\b.txt,120,<hash>,rw" gives four fields.
            if (matches.Count < 4)
                throw new PlatypatchException($"Encountered bad manifest file entry line {line}");

            var entry = new ManifestFileEntry();
            entry.RelativePath = ParseRelativePath(line, matches[0].Value);
            entry.Size = ParseSize(line, matches[1].Value);
            entry.Hash = ParseHash(line, matches[2].Value);
            entry.Flags = ParseFlags(line, matches[3].Value);

            // Compressed size and type are read only when there are exactly six fields; with five,
            // or more than six, the extra fields are ignored and both keep their defaults.
            if (matches.Count == 6)
            {
                entry.CompressedSize = ParseSize(line, matches[4].Value);
                entry.CompressionType = ParseCompressionType(line, matches[5].Value);
            }

            return entry;
        }

        private string ParseCompressionType(string line, string compressionType)
        {
            if (string.IsNullOrEmpty(compressionType))
                throw new PlatypatchException($"Encountered bad compression type ({compressionType}) when parsing manifest entry line '{line}'");

            return compressionType;
        }

        /// <summary>
        /// Hashes containing '+' or '/' are decoded as standard Base64; otherwise '-' and '_' are
        /// mapped to '+' and '/' first, so URL-safe text decodes too. No padding is added, and any
        /// decode error is rethrown as PlatypatchException with the cause attached.
        /// </summary>
        private byte[] ParseHash(string line, string entryHash)
        {
            try
            {
                if (entryHash.Contains("+") || entryHash.Contains("/"))
                    return Convert.FromBase64String(entryHash);

                entryHash = entryHash.Replace('-', '+');
                entryHash = entryHash.Replace('_', '/');
                return Convert.FromBase64String(entryHash);
            }
            catch (Exception e)
            {
                throw new PlatypatchException($"Encountered bad hash ({entryHash}) when parsing manifest entry line '{line}'", e);
            }
        }

        private static string ParseRelativePath(string line, string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
                throw new PlatypatchException($"Encountered bad relative path ({relativePath}) when parsing manifest entry line '{line}'");

            // Backslash separators are turned into the current platform's separator, so "a\b.txt"
            // becomes "a/b.txt" on Unix.
            return relativePath.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Sizes must parse as a long and be zero or more; "-1", "" and "12kb" all throw.
        /// </summary>
        private static long ParseSize(string line, string rawSize)
        {
            if (string.IsNullOrEmpty(rawSize) ||
                !long.TryParse(rawSize, out long rawSizeValue) ||
                rawSizeValue < 0)
                throw new PlatypatchException($"Encountered bad size ({rawSize}) when parsing manifest entry line '{line}'");

            return rawSizeValue;
        }

        /// <summary>
        /// Each character adds one flag, so "rwx" gives Readable | Writable | Executable, and
        /// repeated letters have no further effect. An empty string or any letter outside d, r, w,
        /// x, c and s throws.
        /// </summary>
        private ManifestFileEntryFlags ParseFlags(string line, string stringFlags)
        {
            if (string.IsNullOrEmpty(stringFlags))
                throw new PlatypatchException($"Encountered bad flags ({stringFlags}) when parsing manifest entry line '{line}'");

            var flags = ManifestFileEntryFlags.None;
            foreach (var f in stringFlags)
            {
                switch (f)
                {
                    case 'd':
                        flags |= ManifestFileEntryFlags.Directory;
                        break;
                    case 'r':
                        flags |= ManifestFileEntryFlags.Readable;
                        break;
                    case 'w':
                        flags |= ManifestFileEntryFlags.Writable;
                        break;
                    case 'x':
                        flags |= ManifestFileEntryFlags.Executable;
                        break;
                    case 'c':
                        flags |= ManifestFileEntryFlags.Compressed;
                        break;
                    case 's':
                        flags |= ManifestFileEntryFlags.Symlink;
                        break;
                    default:
                        throw new PlatypatchException($"Encountered unknown flag ('{f}') when parsing flags ('{stringFlags}') in manifest entry line '{line}'");
                }
            }

            return flags;
        }
    }
}
