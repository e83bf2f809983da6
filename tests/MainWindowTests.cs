namespace ConsentDb.Tests
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using NUnit.Framework;

	[TestFixture]
	public class MainWindowTests
	{
		[Test]
		public void LoginListsOpenProtocolsAndFillsCombos()
		{
			using (Harness h = new Harness())
			{
				Assert.AreEqual(new string[] { "IRB-1|R01-100|1/1/1900|Smith|3/1/2024|Heart Study|20", "IRB-5|R01-200|1/1/1900|Jones|1/1/1900|Lung Study|0" }, h.Rows().ToArray());
				Assert.AreEqual(new object[] { "IRB-1", "IRB-2", "IRB-4" }, new List<object>(System.Linq.Enumerable.Cast<object>(Harness.Get<ComboBox>(h.Main, "cmbIrb").Items)).ToArray());
				Assert.IsEmpty(h.Messages);
			}
		}
	}
}
