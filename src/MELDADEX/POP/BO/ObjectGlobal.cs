/*
 * Holds one hoCurrency, one hoItemTax and one hoBaseUOM, all built from the same BusinessRule in
 * the constructor and exposed read-only. Init loads currency then item tax, InitTax reloads item
 * tax alone, and neither method loads hoBaseUOM.
 */
namespace MELDADEX.POP.BO {
	public class ObjectGlobal {
		BusinessRule m_br;
		hoCurrency m_hoCurrency;
		hoItemTax m_hoItemTax;
		hoBaseUOM m_hoBaseUOM;

		internal ObjectGlobal(BusinessRule br) {
			m_br = br;
			m_hoCurrency = new hoCurrency(br);
			m_hoItemTax = new hoItemTax(br);
			m_hoBaseUOM = new hoBaseUOM(br);
		}
		public void Init() {
			m_hoCurrency.Load();
			m_hoItemTax.Load();
		}
		public void InitTax() {
			m_hoItemTax.Load();
		}
		public hoCurrency Currency {
			get { return m_hoCurrency; }
		}
		public hoItemTax ItemTax {
			get { return m_hoItemTax; }
		}
		public hoBaseUOM BaseUOM {
			get { return m_hoBaseUOM; }
		}
	}
}
