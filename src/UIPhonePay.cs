/*
 * Phone payment window fields: number and SMS-code inputs, labels, two buttons and last
 * code-request time; no methods.
 */
using UnityEngine;

public class UIPhonePay : UIWindow
{
	private UIInput m_phoneNumber;

	private UIInput m_smsCode;

	private UILabel m_title;

	private UILabel m_countDown;

	private UILabel m_payMsg;

	private float m_lastGetCodeTime;

	private UIButton m_getCodeBtn;

	private UIButton m_payBtn;
}
