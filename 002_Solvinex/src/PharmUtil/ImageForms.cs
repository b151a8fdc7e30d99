/*
 * Draws the claim and receipt images on blank white A4 pages instead of insurer-specific forms.
 * newPage makes every 827 by 1169 white bitmap. makeReceiptImage writes one text line per receipt
 * item and per medicine onto such a page. makeClaimInstance hands one page and a copy of the
 * patient's info to ClaimForm, whose CSV lists a key and a position for each field.
 */
using PharmacyAPI;
using PharmacyAPI.ImageControl;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PharmUtil
{
    /// <summary>
    /// 청구서/영수증 이미지를 만드는 나머지 절반: 보험사별 양식은 없으므로 빈 용지에 항목을 적는다.
    /// </summary>
    internal static partial class IMAGE
    {
        // A4, 100 dpi
        private const int PAGE_WIDTH = 827;
        /// <summary>
        /// 827 and 1169 are A4's 8.27 by 11.69 inches at 100 pixels per inch.
        /// </summary>
        private const int PAGE_HEIGHT = 1169;

        /// <summary>
        /// 환자 정보를 기입할 청구서 한 장.
        /// </summary>
        private static ImageController makeClaimInstance(Patient patient)
        {
            // The dictionary is copied, so the form gets its own key set and does not share the
            // patient's dictionary. The one blank page passed here becomes page 0 of the form.
            return new ClaimForm(new Dictionary<string, string>(patient.patientInfoDictionary), newPage());
        }

        /// <summary>
        /// 처방전 한 건의 약제비 영수증.
        /// </summary>
        private static Bitmap makeReceiptImage(Prescription prescription, Patient patient)
        {
            // Null values in these concatenations print as empty text. Because of the ?. lookups,
            // a missing pharmacy prints as "약국:  ()" rather than throwing.
            var lines = new List<string>
            {
                "약제비 영수증",
                "환자성명: " + patient.Name,
                "영수증번호: " + prescription.receiptNum,
                "교부번호: " + prescription.prescriptionNum,
                "조제일: " + prescription.prepareDate + "  투약일수: " + prescription.dosingDays,
                "본인부담금: " + prescription.individualCharge + "  공단부담금: " + prescription.organizationCharge,
                "비급여: " + prescription.uninsuredCharge + "  납부한금액: " + prescription.paidCharge,
                "약국: " + prescription.pharmacy?.name + " (" + prescription.pharmacy?.bnum + ")",
            };
            // A prescription without a medicine list simply gets no medicine lines.
            foreach (var medicine in prescription.medicines ?? new List<Medicine>())
            {
                lines.Add(medicine.name + " " + medicine.Dose + " x " + medicine.NumberOfDoses + " = " + medicine.TotalDose);
            }

            Bitmap image = newPage();
            // The Graphics and Font are disposed before returning, while the bitmap itself goes to
            // the caller.
            using (Graphics graphics = Graphics.FromImage(image))
            using (Font font = new Font("맑은 고딕", 14))
            {
                for (var i = 0; i < lines.Count; i++)
                {
                    // Each line sits 32 pixels under the previous one, starting at (60, 60). The
                    // eight heading lines take indices 0 to 7, so the first medicine lands at y =
                    // 60 + 8 × 32 = 316.
                    graphics.DrawString(lines[i], font, Brushes.Black, 60, 60 + i * 32);
                }
            }
            return image;
        }

        private static Bitmap newPage()
        {
            // A new Bitmap starts fully transparent, so it is cleared to white below to serve as
            // paper. The Graphics is released before the page is returned.
            Bitmap page = new Bitmap(PAGE_WIDTH, PAGE_HEIGHT);
            using (Graphics graphics = Graphics.FromImage(page))
            {
                graphics.Clear(Color.White);
            }
            return page;
        }

        /// <summary>
        /// 보험사 공통 청구서: key,가로,세로,페이지
        /// </summary>
        private class ClaimForm : ImageController
        {
            public ClaimForm(Dictionary<string, string> patientInfoDictionary, params Bitmap[] billImages)
                : base(patientInfoDictionary, billImages)
            {
            }

            /// <summary>
            /// One row per field, written as key,x,y,page. All seven fields sit on page 0 at x 100,
            /// stepping 40 pixels down from y 100 to y 340; page 0 is the single page that
            /// makeClaimInstance passes in.
            /// </summary>
            protected override string Csv => string.Join(Environment.NewLine,
                "name,100,100,0", "birth,100,140,0", "phoneNumber,100,180,0", "beneficiary,100,220,0",
                "bank,100,260,0", "account,100,300,0", "date,100,340,0");
        }
    }
}
