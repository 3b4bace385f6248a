/*
 * Reads and writes a binary pack holding one named data blob plus string metadata. A 16-byte
 * prefix holds the "GADP" magic, version, platform, file type, header size, header encryption
 * type, its seed and two padding bytes. The header follows the prefix, optionally XOR-masked with
 * a keystream built from the seed, and the data follows the header. Readers call Open, then
 * ReadHeader, whose result is cached, then ReadData. ReadData inflates with zlib and, when there
 * are several entries, places each chunk at its unpacked offset. Failure paths call Close, which
 * clears error, and then set error and return false or null.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System;
using Ionic.Zlib;
using UnityEngine;

namespace QuavoTo
{
	public class AssetPack
	{
		public string error {get; private set;}
		public int version {get; private set;}
		public TargetPlatform targetPlatform {get; private set;}
		public FileType fileType {get; private set;}

		public bool Open(byte[] data)
		{
			return Open(new BinaryReader(new MemoryStream(data)));
		}

		private BinaryReader m_reader;
		
		public bool Open(BinaryReader r)
		{
			// Opening drops any earlier reader and cached header.
			Close();
			m_reader = r;
			if(m_reader == null)
			{
				Close();
				error = "invalid reader"; 
				return false;
			}
			try
			{
				uint magic = r.ReadUInt32();
				if(magic != m_magic)
				{
					// Close must run before error is assigned, because Close resets error to null.
					Close();
					error = "not a gadp pack";
					return false;
				}
				version = r.ReadUInt16();
				// Only versions 0 and 1 pass, and Write always emits 1.
				if(version > 1)
				{
					Close();
					error = "incompatible version";
					return false;
				}
				targetPlatform = (TargetPlatform)r.ReadByte();
				fileType = (FileType)r.ReadByte();
			}
			catch(IOException e)
			{
				Close();
				error = e.Message;
				return false;
			}
			return true;
		}

		private Header m_header;
		
		public Header ReadHeader()
		{
			if(m_header != null)
				return m_header;
			if(m_reader == null)
			{
				error = "invalid reader";
				return null;
			}
			m_header = new Header();
			try
			{
				long streamLength = m_reader.BaseStream.Length;
				// Position 8 is just past the magic, version, platform and file type. The two
				// padding bytes at 14 and 15 put the header at 16.
				m_reader.BaseStream.Seek(8, SeekOrigin.Begin);
				int headerSize = m_reader.ReadInt32();
				EncryptionType hEncryptionType = (EncryptionType)m_reader.ReadByte();
				byte seed = m_reader.ReadByte();
				// The header must fit after the 16-byte prefix: a 100-byte stream allows at most
				// 84 header bytes.
				if(headerSize < 0 || headerSize > streamLength - 16)
				{
					Close();
					error = "invalid header size";
					return null;
				}
				m_reader.BaseStream.Seek(16, SeekOrigin.Begin);
				byte[] data = m_reader.ReadBytes(headerSize);
				if(hEncryptionType != EncryptionType.UNENCRYPTED)
				{
					// XOR with the same seed undoes the mask that Write applied.
					if(hEncryptionType == EncryptionType.SIMPLE_XOR)
						XOREncryption(seed, data);
					else
					{
						Close();
						error = "unsupported header encryption";
						return null;
					}
				}
				BinaryReader headerReader = new BinaryReader(new MemoryStream(data));
				m_header.name = ReadString(headerReader);
				m_header.dataSize = headerReader.ReadUInt32();
				m_header.dataCRC32= headerReader.ReadUInt32();
				m_header.dataCompression = (CompressionType)headerReader.ReadByte();
				m_header.dataEncryption = (EncryptionType)headerReader.ReadByte();
				ushort entryCount =  headerReader.ReadUInt16();
				m_header.m_dataEntries = new Header.DataEntry[entryCount];
				// Stored entry offsets count from the end of the header. Adding 16 + headerSize
				// makes them absolute stream positions.
				uint dataOffset = 16 + (uint)headerSize;
				// Unpacked offsets are not stored. They are running sums of unpackedSize, so
				// entries sit back to back in the output.
				uint unpackedOffset =0;
				for(uint i=0; i<entryCount; i++)
				{
					uint packedOffset = headerReader.ReadUInt32();
					m_header.m_dataEntries[i].packedOffset = packedOffset + dataOffset;
					m_header.m_dataEntries[i].unpackedOffset = unpackedOffset;
					m_header.m_dataEntries[i].packedSize = headerReader.ReadUInt32();
					m_header.m_dataEntries[i].unpackedSize = headerReader.ReadUInt32();
					m_header.m_dataEntries[i].crc32 = headerReader.ReadUInt32();
					// The sums are done in ulong so that offset plus size cannot wrap around uint
					// and slip past the bounds check.
					ulong packedEnd = (ulong)packedOffset + dataOffset + m_header.m_dataEntries[i].packedSize;
					ulong unpackedEnd = (ulong)unpackedOffset + m_header.m_dataEntries[i].unpackedSize;
					if(packedEnd > (ulong)streamLength || unpackedEnd > m_header.dataSize)
					{
						Close();
						error = "invalid data entry";
						return null;
					}
					unpackedOffset += m_header.m_dataEntries[i].unpackedSize;
				}
				// Every byte left in the header is metadata, parsed on demand by Header.meta.
				m_header.m_metaData = headerReader.ReadBytes((int)(headerSize - headerReader.BaseStream.Position));
			}
			catch(IOException e)
			{
				Close();
				error = e.Message;
				return null;
			}
			return m_header;
		}
		
		public byte[] ReadData()
		{
			Header header = ReadHeader();
			if(header == null)
				return null;
		 	// With a single entry, the chunk is returned as read or inflated, with no size check
		 	// or copy.
		 	bool split = header.m_dataEntries.Length > 1;
			byte[] unpacked = split ? new byte[header.dataSize] : null;
			try
			{
				foreach(Header.DataEntry e in header.m_dataEntries)
				{
					m_reader.BaseStream.Seek(e.packedOffset, SeekOrigin.Begin);
					byte[] chunk = m_reader.ReadBytes((int)e.packedSize);
					CompressionType compression = header.dataCompression;
					// Only DEFLATE triggers inflation. RAW and any other value pass the chunk
					// through unchanged.
					if(compression != CompressionType.RAW && compression == CompressionType.DEFLATE)
						chunk = ZlibStream.UncompressBuffer(chunk);
					// Each split chunk must provide at least unpackedSize bytes for its slot.
					// Extra bytes are not copied.
					if(split && chunk.Length < e.unpackedSize)
					{
						Close();
						error = "invalid data entry";
						return null;
					}
					if(split)
						Buffer.BlockCopy(chunk, 0, unpacked, (int)e.unpackedOffset, (int)e.unpackedSize);
					else
						return chunk;
				}
				return unpacked;
			}
			catch(Exception e) when (e is IOException || e is ZlibException)
			{
				Close();
				error = e.Message;
				return null;
			}
		}

		/// <summary>
		/// Resets the reader, cached header, version and error. targetPlatform and fileType keep
		/// their last values.
		/// </summary>
		public void Close()
		{
			if(m_reader != null)
				m_reader.Close();
			m_reader = null;
			m_header = null;
			version = 0;
			error = null;
		}

		public enum CompressionType
		{
			RAW,
			DEFLATE
		}
		
		public enum EncryptionType
		{
			UNENCRYPTED,
			SIMPLE_XOR
		}
		
		public enum TargetPlatform
		{
			NOT_SET,
			UNIVERSAL
		}
		
		public enum FileType
		{
			UNKNOWN
		}
		
		public class Header
		{
			public string name{get; internal set;}
			public uint dataSize {get; internal set;}
			public uint dataCRC32 {get; internal set;}
			public CompressionType dataCompression {get; internal set;}
			public EncryptionType dataEncryption {get; internal set;}

			private Dictionary<string,string> m_meta;
			public Dictionary<string,string> meta
			{
				get
				{
					// Metadata is parsed on first access. The property returns null when there are
					// no metadata bytes.
					ParseMeta();
					return m_meta;
				}
			}

			internal byte[] m_metaData;
			internal struct DataEntry
			{
				public uint packedOffset;
				public uint unpackedOffset;
				public uint packedSize;
				public uint unpackedSize;
				public uint crc32;
			}
			internal DataEntry[] m_dataEntries;

			public bool CheckCRC32(byte[] data)
			{
				// Write stores 0 when calculateCRC32 is false, so a stored CRC of 0 accepts any
				// data.
				if(dataCRC32 == 0)
					return true;
				return GetCRC32(data, 0, (uint)data.Length) == dataCRC32;
			}

			private void ParseMeta()
			{
				if(m_meta != null || m_metaData == null)
					return;
				m_meta = new Dictionary<string, string>();
				BinaryReader metaReader = new BinaryReader(new MemoryStream(m_metaData));
				uint metaCount = metaReader.ReadUInt16();
				for(uint i=0; i<metaCount; i++)
				{
					string k = ReadString(metaReader);
					string v = ReadString(metaReader);
					// Dictionary.Add throws ArgumentException on a repeated key.
					m_meta.Add(k,v);
				}				
			}
		}
	
		/// <summary>
		/// Builds the header in memory first, so that its final size can go into the prefix before
		/// the header bytes. The writer is closed on success and on IOException.
		/// </summary>
		public static bool Write(BinaryWriter writer, string name, byte[] data, Dictionary<string,string> meta=null, CompressionType compressionType = CompressionType.DEFLATE, EncryptionType headerEncryptionType = EncryptionType.SIMPLE_XOR, EncryptionType dataEncryptionType = EncryptionType.UNENCRYPTED, uint dataSplitSize = 0, bool calculateCRC32= false, TargetPlatform targetPlatform = TargetPlatform.NOT_SET, FileType  fileType = FileType.UNKNOWN)
		{
			try
			{
				uint dataSize = (uint)data.Length;
				uint crc = calculateCRC32 ? GetCRC32(data, 0, (uint)data.Length) : 0;
				MemoryStream headerStream = new MemoryStream();
				BinaryWriter headerWriter = new BinaryWriter(headerStream);
				WriteString(headerWriter, name);
				headerWriter.Write(dataSize);
				headerWriter.Write(crc);
				headerWriter.Write((byte)compressionType);
				headerWriter.Write((byte)dataEncryptionType);
				// Ceiling division: 2500 bytes split at 1000 gives 2499/1000+1 = 3 entries of
				// 1000, 1000 and 500 bytes.
				uint entryCount = dataSplitSize == 0 ? 1 : (dataSize-1)/dataSplitSize+1;
				headerWriter.Write((ushort)entryCount);
				uint offset = 0;
				for(uint i=0; i<entryCount; i++)
				{
					// Packed offsets equal the running unpacked offset. This holds for RAW data,
					// and DEFLATE only ever produces one entry, at offset 0.
					headerWriter.Write(offset);
					uint unpackedSize = dataSize;
					if(dataSplitSize > 0)
						unpackedSize = (i+1) < entryCount ? dataSplitSize : dataSize - i * dataSplitSize;
					// The entry CRC covers the uncompressed slice, before any compression.
					uint entryCrc = calculateCRC32 ? GetCRC32(data, offset, unpackedSize) : 0;
					switch(compressionType)
					{
						case CompressionType.RAW:
							headerWriter.Write(unpackedSize);
						break;
						case CompressionType.DEFLATE:
							// DEFLATE with more than one entry returns false. Otherwise the whole
							// buffer is compressed, and its compressed length becomes the packed
							// size.
							if(entryCount > 1)
								return false;
							data = ZlibStream.CompressBuffer(data);
							headerWriter.Write(data.Length);
						break;
						default:
						return false;
					}
					headerWriter.Write(unpackedSize);
					headerWriter.Write(entryCrc);
					offset += unpackedSize;
				}
				if(meta != null)
				{
					headerWriter.Write((ushort)meta.Count);
					foreach(KeyValuePair<string,string> pair in meta)
					{
						WriteString(headerWriter, pair.Key);
						WriteString(headerWriter, pair.Value);
					}
				}
				else
					headerWriter.Write((ushort)0);
				// The seed falls in 0 to 254.
				byte hSeed = (byte)(m_random.Next()%255);
				byte[] headerData = headerStream.ToArray();
				if(headerEncryptionType != EncryptionType.UNENCRYPTED)
				{
					if(headerEncryptionType == EncryptionType.SIMPLE_XOR)
						XOREncryption(hSeed, headerData);
				}
				// BinaryWriter writes these ASCII chars as four single bytes, matching the m_magic
				// check in Open.
				writer.Write("GADP".ToCharArray()); // 4
				writer.Write((ushort)1); // 2 version
				writer.Write((byte)targetPlatform); //1
				writer.Write((byte)fileType); //1
				// XOR masking keeps the length unchanged, so the stream length equals the length
				// of headerData.
				writer.Write((uint)headerStream.Length); //4
				writer.Write((byte)headerEncryptionType); //1
				writer.Write(hSeed);// 1
				writer.Write(new byte[2]); // 2
				writer.Write(headerData);
				writer.Write(data);
				writer.Close();
			}
			catch(IOException)
			{
				writer.Close();
				return false;
			}
			return true;
		}

		static void WriteString(BinaryWriter bw, string s)
		{
			// A string is stored as a ushort UTF-8 byte count followed by the bytes, which is the
			// layout ReadString reads.
			bw.Write((ushort)Encoding.UTF8.GetByteCount(s));
			bw.Write(Encoding.UTF8.GetBytes(s));
		}

		static string ReadString(BinaryReader br)
		{
			ushort length = br.ReadUInt16();
			byte[] bytes = br.ReadBytes(length);
			return Encoding.UTF8.GetString(bytes);
		}

		static uint[] CRC32Table;

		public static uint GetCRC32(byte[] data, uint offset, uint size)
		{
			// The 256-entry lookup table is built once, on the first call.
			if(CRC32Table == null)
			{
				CRC32Table = new uint[256];
				for(uint i=0;i<256;i++)
				{
					uint v = i;
					for(int j=0;j<8;j++)
						v = (v & 1) != 0 ? (v >> 1) ^ 0xEDB88320 : (v >> 1);
					CRC32Table[i] = v;
				}
			}
			uint crc = 0xffffffff;
			// Table-driven CRC-32 over data[offset, offset+size), with the register inverted at
			// the start and the end.
			for (uint i=offset; i<offset+size;i++)
				crc = (crc >> 8) ^ CRC32Table[(data[i] ^ crc) & 0xff];
			return crc ^ 0xffffffff;
		}

		/// <summary>
		/// Squares x, adds w after raising it by a constant, and swaps the two 32-bit halves of the
		/// result.
		/// </summary>
		static ulong MSWS(ulong x, ulong w)
		{
			x *= x;
			x += w+=0xB5AD4ECEDA1CE2A9;
			return (x >> 32) | (x <<32);
		}
		
		/// <summary>
		/// Fills a 68-byte key from the seed with 18 MSWS rounds. The low 32 bits of each of the
		/// last 17 rounds go in, in BitConverter byte order. The data is then XORed with the key
		/// repeated, so applying it twice with one seed restores the input.
		/// </summary>
		static void XOREncryption(byte seed, byte[] data)
		{
			byte[] k = new byte[4*17];
            ulong s = seed;
			ulong w = 0x27;
			s = MSWS(s,w);
			for(int i=0;i<17;i++)
			{
				s = MSWS(s,w);
				byte[] bytes = System.BitConverter.GetBytes((uint)s);
				for(int j=0;j<4;j++)
				{
					k[i*4+j] = bytes[j];
				}
			}
			for(uint i = 0;i<data.Length;i++)
			{
				data[i] = (byte)(data[i] ^ k[i%k.Length]);
			}
		}

		static readonly uint m_magic = BitConverter.ToUInt32(Encoding.ASCII.GetBytes("GADP"), 0);
		static System.Random m_random = new System.Random();
	}
}
