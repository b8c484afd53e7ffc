// Plays the callers of the libraries: a .NET program using i2capi_dotnet on the stand-in board,
// LabVIEW calling the wrapper, and the plug-in host loading the EDID plug-in.
using System;
using brabevex.I2cApi.DotNet;

namespace brabevex.Example
{
	public static class Program
	{
		public static int Main()
		{
			Console.WriteLine("I2C tool suite example");
			BoardExample();
			return 0;
		}

		// i2capi_dotnet: opens the stand-in board, writes bytes to the RAM at 0x50 and reads
		// them back in one combined message.
		private static void BoardExample()
		{
			using (Board board = new Board("127.0.0.1", Board.GetSchedulerIpPort(), ""))
			{
				HardwareInfo hi = new HardwareInfo();
				hi.board_type = BoardType.DUMMY;
				hi.serial_number = 1;
				board.Open(hi);
				HardwareInfo open = board.HardwareInfoOfOpenBoard;
				Console.WriteLine("Board: " + open.board_type + ", serial " + open.serial_number);

				I2cAddress address = new I2cAddress(0x50, false);
				ArrayListByte data = new ArrayListByte();
				data.ByteArray = new byte[] { 0x10, 0xCA, 0xFE, 0x42 };
				MasterMessageList write = new MasterMessageList();
				MasterMessageTx tx = new MasterMessageTx(address, data);
				write.Add(tx);
				board.Master.Bitrate = 400000;
				board.Master.TransferData(write);
				Console.WriteLine("Wrote to " + address + ": " + Hex(data.ByteArray) + " (" + tx.BytesTransferred + " bytes acknowledged)");

				ArrayListByte pointer = new ArrayListByte();
				pointer.Add(0x10);
				MasterMessageList read = new MasterMessageList();
				MasterMessageRx rx = new MasterMessageRx(address, 3);
				read.Add(new MasterMessageTx(address, pointer));
				read.Add(rx);
				board.Master.TransferData(read);
				Console.WriteLine("Read from " + address + " at 0x10: " + Hex(rx.Data.ByteArray));
				board.Close();
			}
		}

		private static string Hex(byte[] bytes)
		{
			return BitConverter.ToString(bytes).Replace("-", " ");
		}
	}
}
