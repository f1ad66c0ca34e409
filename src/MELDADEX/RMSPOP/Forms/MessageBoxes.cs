using System;
using System.Windows.Forms;
using MELDADEX.POP.BO;

namespace MELDADEX.RMSPOP.Forms {
    /// <summary>
    /// Asks how to receive a transfer line with less stock on hand than the quantity to receive:
    /// BRule.intMsgOption becomes 1 (receive what is on hand) or 2 (cancel).
    /// </summary>
    public class frmMessageBox : Form {
        protected readonly BusinessRule BRule;

        public frmMessageBox(BusinessRule br)
            : this(br, "The quantity to receive is more than the quantity on hand.", "Receive on hand") {
        }

        protected frmMessageBox(BusinessRule br, string message, string accept) {
            BRule = br;
            Text = "Receive";
            var label = new Label { Text = message, AutoSize = true, Left = 12, Top = 12 };
            var ok = new Button { Text = accept, Left = 12, Top = 48, Width = 140 };
            var cancel = new Button { Text = "Cancel", Left = 160, Top = 48, Width = 100 };
            ok.Click += (s, e) => Answer(1);
            cancel.Click += (s, e) => Answer(2);
            Controls.Add(label);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            Width = 420;
            Height = 130;
            BRule.intMsgOption = 2;
        }

        private void Answer(int option) {
            BRule.intMsgOption = option;
            Close();
        }
    }

    /// <summary>
    /// Asks how to receive a purchase order line past its ordered quantity: BRule.intMsgOption
    /// becomes 1 (receive only what is outstanding) or 2 (cancel).
    /// </summary>
    public class frmMessageBoxPO : frmMessageBox {
        /// <summary>Set for matrix items.</summary>
        public bool itemcheck;

        public frmMessageBoxPO(BusinessRule br)
            : base(br, "The quantity to receive is more than the quantity still on order.", "Receive outstanding") {
        }
    }
}
