using PharmacyAPI;
using System.Collections.Generic;
using System.Drawing;
using PharmacyAPI.ImageControl;

namespace PharmUtil
{
    /// <summary>
    /// 보험청구 이미지를 만드는 과정을 요약한 클래스.  
    /// </summary>
    internal static partial class IMAGE
    {
        /// <summary>
        /// 보험 종류에 해당하는 청구서 파일을 받아, <p>환자 정보만 기입한 이미지를 만든다.</p>
        /// 청구이미지는 보험사별로 기입된 페이지 별로 반환
        /// </summary>
        /// <param name="patient"></param>
        /// <returns>Bitmap의 배열을 반환</returns>
        public static Bitmap[] makeClaimImages(Patient patient)
        {
            return makeClaimInstance(patient).MakeClaimImage();
        }

        /// <summary>
        /// <p>약 영수증 그림을 bitmap을 list에 처방전 수만큼 만들어서 돌려줌</p>
        /// 악 영수증에 들어갈 자료를 처방전과 patient에서 받아서 자동으로 만듬.
        /// </summary>
        public static List<Bitmap> makeReceiptImages(List<Prescription> prescriptions, Patient patient) {
            List<Bitmap> images = new List<Bitmap>();
            foreach (var prescription in prescriptions)
            {
                images.Add(makeReceiptImage(prescription, patient));
            }
            return images;
        }
    }
}
