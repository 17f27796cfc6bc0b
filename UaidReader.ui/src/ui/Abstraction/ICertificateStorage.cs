/*
 * Declares a store of X.509 certificates that can be listed, added, removed and queried by an
 * untyped selector.
 */
using System.Collections.Generic;
using Org.BouncyCastle.X509;

namespace UaidReader.ui.Abstraction
{
	public interface ICertificateStorage 
	{
		IEnumerable<X509Certificate> Certificates { get; }

		void Add(X509Certificate Crt);
		void Remove(X509Certificate Crt);

		IEnumerable<X509Certificate> GetMatches(object selector);
	}
}
