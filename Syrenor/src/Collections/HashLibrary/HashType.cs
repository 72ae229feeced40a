/*
 * Names the string hashes that HashFactory.CreateEqualityComparer can build.
 */
namespace Syrenor.Collections.HashLibrary
{
	internal enum HashType
	{
		MD5,
		MySql,
		JSHash
	}
}
