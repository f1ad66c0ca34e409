// Namespaces of the product's sibling libraries that files of this library import, but from which
// this library uses no type. Declared here so that those using directives resolve.
namespace MELDADEX.APP.Core.Shared.Contracts.Tax { }
namespace MELDADEX.APP.Core.Shared.Finance { }
namespace MELDADEX.APP.Core.Shared.Infastructure.Util { }
namespace MELDADEX.APP.Core.Shared.Reports { }
namespace MELDADEX.APP.Resources.DB { }
namespace MELDADEX.APP.Resources.Properties { }
namespace MELDADEX.POP.BO.Generic { }
namespace MELDADEX.POP.Common.Enums { }
namespace MELDADEX.POP.Common.Utility { }
namespace MELDADEX.POP.Common.View { }
namespace MELDADEX.POP.DB.DC { }
namespace MELDADEX.POP.DB.DataObjects { }
namespace MELDADEX.RMS.DB { }
namespace MELDADEX.RMSPOP.BO { }
namespace MELDADEX.RMSPOP.Forms.Forms { }
