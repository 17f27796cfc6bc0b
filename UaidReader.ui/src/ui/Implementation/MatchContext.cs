/*
 * Checks data-group contents against the hashes in a document security object. Parse reads one DER
 * sequence, picks the digest from its algorithm identifier and builds a map from file id to
 * expected hash. MatchAsync then hashes the given bytes with that digest on the thread pool and
 * compares the result with the stored entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Org.BouncyCastle.Asn1;
using UaidReader.Abstraction;
using UaidReader.ElementaryFiles;
using UaidReader.ui.Abstraction;

namespace UaidReader.ui.Implementation
{
    public class MatchContext : IMatchContext
    {
        private readonly IHash MsgDigest;

        private readonly Dictionary<int, byte[]> Hashes;

        private MatchContext(IHash digest, Dictionary<int, byte[]> hashes)
        {
            this.MsgDigest = digest ?? throw new ArgumentNullException(nameof(digest));
            this.Hashes = hashes ?? throw new ArgumentNullException(nameof(hashes));
        }

        public Task<bool> MatchAsync(int sfi, byte[] data)
        {
            return
                Task.Run(() =>
                {
                    byte[] hash = this.MsgDigest.ComputeHash(data);

                    // An id with no stored hash never matches, whatever the data.
                    if(this.Hashes.TryGetValue(sfi, out byte[] expected))
                    {
                        return Task.FromResult(hash.SequenceEqual(expected));
                    }

                    return Task.FromResult(false);
                });
        }

        public static IMatchContext Parse(Stream content)
        {
            var root = (DerSequence)Asn1Object.FromStream(content);

            // The top sequence needs at least three elements: element 1 holds the algorithm
            // identifier and element 2 the hash list.
            if (root == null || root.Count < 3)
            {
                throw new Exception("Not support current format of SOD.");
            }

            // Only the OID "2.16.840.1.101.3.4.2.1" selects Crypto.CreateSha256; any other
            // identifier falls back to Crypto.CreateSha1.
            var digest = ((DerSequence)root[1])[0].ToString() == "2.16.840.1.101.3.4.2.1"
                ? Crypto.CreateSha256()
                : Crypto.CreateSha1();

            // Each entry must be a sequence of an integer id and an octet-string hash; a repeated
            // id makes ToDictionary throw.
            var hashes = ((DerSequence)root[2])
                            .ToArray<DerSequence>()
                            .Select(item => new { sfi = ((DerInteger)item[0]).Value.IntValue, hash = ((Asn1OctetString)item[1]).GetOctets() })
                            .ToDictionary(item => item.sfi, item => item.hash);

            return new MatchContext(digest, hashes);
        }
    }
}
