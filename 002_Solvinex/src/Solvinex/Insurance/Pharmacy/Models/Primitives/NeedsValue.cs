namespace Solvinex.Insurance.Pharmacy.Models.Primitives
{
	/// <summary>
	/// Whether extra authentication applies to a dispensing record.
	/// </summary>
	public enum NeedsValue
	{
		/// <summary>
		/// - 없음 : 조제 medicine이 있으나 『추가인증』하지 않은 경우
		/// </summary>
		No = 0,
		/// <summary>
		/// - 선택 : 조제 내용이 없는 경우 → 추가인증시 선택
		/// - 환자가 추가인증 누르지 않음 → 선택
		///    비대면으로 전송된 건에 추가인증에 메모사항은 입력되나 value는 0으로 전송되고, NeedsExtraAuth에는 선택으로 처리함
		/// </summary>
		Option,
		/// <summary>
		/// - 필요 : 조제 내용이 있고 + 환자가 『추가인증』 누를 경우
		/// </summary>
		Yes
	}
}
