namespace TorneNix.Common
{
    /// <summary>
    /// 판매 내역: the sale line of a terminal file (see clsApproval.saledata_Set).
    /// </summary>
    class clsSaleData
    {
        public string salecasher;       // 판매약사
        public string customer;         // 고객정보
        public string otcamt;           // 일반약 금액
        public string vatamt;           // 부가세
        public string disamt;           // 할인액
        public clsProduct[] products;   // 판매 약품
    }

    /// <summary>
    /// 판매 약품: one product group of the sale line.
    /// </summary>
    class clsProduct
    {
        public string barcode;          // 바코드
        public string saleamt;          // 판매액
        public string price;            // 단가
        public string qty;              // 수량
        public string modify;           // 가격조정 (정상 : 0, 감액 : 1, 증액 : 2)
    }

    /// <summary>
    /// 수납 내역: the payment line of a terminal file (see clsApproval.sunabdata_Set).
    /// </summary>
    class clsSunabData
    {
        public string otcamt;           // 약품 판매액
        public string vatamt;           // 약품 판매 부가세
        public string etcamt;           // 약품 외 판매액
        public string divapp;           // 지불 방식
        public string apprno;           // 승인번호
        public string catno;            // CAT번호
        public string cardname;         // 카드사명
        public string cardno;           // 카드번호
        public string termno;           // 단말기번호
        public string apprdt;           // 승인일시
        public string total;            // 처방건 합계액 (처방전 금액이 비었을 때)
        public clsPres[] presData;      // 처방전
    }

    /// <summary>
    /// 처방전: one prescription group of the payment line.
    /// </summary>
    class clsPres
    {
        public string serpres;          // 일련번호
        public string inDate;           // 조제일
        public string inNo;             // 조제 번호
        public string customer;         // 고객 번호
        public string totamt;           // 처방건 전체 합계액
    }

    /// <summary>
    /// 취소 내역: the cancel line of a terminal cancel file (see clsApproval.canceldata_Set).
    /// </summary>
    class clsCancelData
    {
        public string salecasher;       // 취소자
        public string otcamt;           // 취소 일반약 금액
        public string vatamt;           // 취소 부가세
    }
}
