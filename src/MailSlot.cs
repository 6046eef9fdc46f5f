using UnityEngine;

public class MailSlot : MonoBehaviour
{
    public UILabel title;
    public UILabel remainTime;
    public GameObject receiveButton;
    public GameObject deleteButton;
    public GameObject openButton;
    public RewardSlot rewardSlot;
    public GameObject multiReward;
    public GameObject noReward;

    public UITexture leaderFace;
    public UILabel senderLabel;

    public MailInformation mailInfo;

    protected string mail_rewardIcon = string.Empty;

    protected bool bExpired = false;

    public static string ConvertTitleToString(MailInformation mail)
    {
        // Normalized in place so the title formats below never receive null; this also changes the
        // caller's mail object.
        if (string.IsNullOrEmpty(mail.sender_nickname))
            mail.sender_nickname = string.Empty;

        string ret = string.Empty;

        // These three keys are format strings that take the sender nickname as argument {0}; any
        // other title is shown as its localized text, or as the raw title when no such key exists.
        switch (mail.title)
        {
            case "Text_Mail_Reward_Heart":
                ret = string.Format(Localization.Get(mail.title), mail.sender_nickname);
                break;
            case "TEXT_FRIENDSHIP_MAIL":
                ret = string.Format(Localization.Get(mail.title), mail.sender_nickname);
                break;
            case "TEXT_MAXLEVEL_MAIL":
                ret = string.Format(Localization.Get(mail.title), mail.sender_nickname);
                break;
            default:
                ret = Localization.Exists(mail.title) ? Localization.Get(mail.title) : mail.title;
                break;
        }

        return ret;
    }

    public void Initialize(MailInformation mail)
    {
        mailInfo = mail;
        bExpired = false;

        // For max-level mail the first reward's value1 is read as a hero vnum. It replaces
        // leader_vnum, so the portrait shows that hero, and the hero's localized name becomes the
        // sender. With no rewards the existing leader_vnum is kept.
        if (mailInfo.title == "TEXT_MAXLEVEL_MAIL")
        {
            int heroVnum = mail.leader_vnum;
            if (mail.rewards != null && mail.rewards.Count > 0)
            {
                // int.Parse throws if value1 is not an integer.
                heroVnum = int.Parse(mail.rewards[0].value1);
                var heroInfo = GameDataTable.Instance().GetHeroInfo(heroVnum);
                if (heroInfo != null)
                {
                    mailInfo.sender_nickname = Localization.Get(heroInfo.NAME);
                }
            }
            mailInfo.leader_vnum = heroVnum;
        }

        if (title != null)
        {
            title.text = ConvertTitleToString(mail);
        }

        if (receiveButton != null)
        {
            // The quick receive button appears only for exactly one reward; several rewards go
            // through the open button instead.
            if (mailInfo.rewards != null && mailInfo.rewards.Count == 1)
                receiveButton.SetActive(true);
            else
                receiveButton.SetActive(false);
        }

        // A null or empty reward list shows the no-reward marker and the delete button. Any mail
        // with rewards hides delete.
        if(mailInfo.rewards == null || mailInfo.rewards.Count == 0)
        {
            rewardSlot.gameObject.SetActive(false);
            multiReward.SetActive(false);
            openButton.SetActive(false);
            noReward.SetActive(true);
            deleteButton.SetActive(true);
        }
        else
        {
            noReward.SetActive(false);
            deleteButton.SetActive(false);

            if (mailInfo.rewards.Count > 1)
            {
                multiReward.SetActive(true);
                rewardSlot.gameObject.SetActive(false);
                openButton.SetActive(true);
            }
            else
            {
                multiReward.SetActive(false);
                rewardSlot.gameObject.SetActive(true);

                var reward = mailInfo.rewards[0];
                rewardSlot.Initialize(reward.reward, reward.value0, reward.value1, true);

                openButton.SetActive(false);
            }
        }

        if (senderLabel != null)
        {
            // The nickname may itself be a localization key, as with the hero NAME set above; it
            // is shown as-is when no such key exists.
            senderLabel.text = !string.IsNullOrEmpty(mail.sender_nickname) && Localization.Exists(mail.sender_nickname) ? Localization.Get(mail.sender_nickname) : mail.sender_nickname;
        }

        // The texture is cleared so UpdateSenderLeaderFace reloads it. Otherwise a reused slot
        // would keep the previous mail's portrait.
        leaderFace.mainTexture = null;
        this.UpdateSenderLeaderFace();

        this.UpdateRemainTime();
    }

    protected void UpdateRemainTime()
    {
        long diff = mailInfo.ExpiredTS.Ticks - UserDataManager.Instance().Now.Ticks;

        // On expiry, MailExpired is sent once up the hierarchy, and bExpired stops every later
        // Update.
        if(diff <= 0)
        {
            gameObject.SendMessageUpwards("MailExpired", this);

            bExpired = true;

            return;
        }

        System.TimeSpan ts = new System.TimeSpan(mailInfo.ExpiredTS.Ticks - UserDataManager.Instance().Now.Ticks);

        if (remainTime != null)
        {
            string t = string.Empty;
            string h = string.Empty;
            string m = string.Empty;

            // Days and hours each appear only when nonzero, and minutes appear only when there are
            // no days. For example, 2d 5h 30m shows days and hours; 0d 0h 0m 40s shows 1 minute,
            // so the countdown never reads zero.
            if (ts.Days > 0)
            {
                t = string.Format(Localization.Get("Text_Mail_Days"), ts.Days);
            }

            if (ts.Hours > 0)
            {
                h = string.Format(Localization.Get("Text_Mail_Hours"), ts.Hours);
            }

            if (string.IsNullOrEmpty(t))
            {
                if (ts.Minutes > 0)
                {
                    m = string.Format(Localization.Get("Text_Mail_Minutes"), ts.Minutes);
                }
                else
                {
                    m = string.Format(Localization.Get("Text_Mail_Minutes"), 1);
                }
            }

            remainTime.text = string.Format(Localization.Get("Text_Mail_RemainTime"), t, h, m);
        }
    }

    protected void UpdateSenderLeaderFace()
    {
        // Called every frame until the loader returns a texture, because RequestHeroFace may
        // finish asynchronously and GetFace can return null until then.
        if (leaderFace.mainTexture == null)
        {
            LoadFaceIcons loader = UtilFunctions.GetTextureLoader();
            string icon_path = string.Empty;

            // When both cnum and vnum are set, the path is built as "C" plus cnum padded to six
            // digits, then "_" and the hero name. For example, cnum 42 gives "C000042_<Name>".
            // GetHeroInfo must find the vnum here, or hero.Name throws.
            if (mailInfo.leader_cnum > 0 && mailInfo.leader_vnum > 0)
            {
                CSDataLibrary.CHeroData hero = GameDataTable.Instance().GetHeroInfo(mailInfo.leader_vnum);

                icon_path = string.Format("C{0:D6}", mailInfo.leader_cnum);
                icon_path += "_" + hero.Name;
            }
            else if (mailInfo.leader_vnum > 0)
            {
                icon_path = GameDataTable.Instance().GetRewardIconPath(CSDataLibrary.REWARD_TYPE.HERO, mailInfo.leader_vnum.ToString(), string.Empty, false);
            }
            else
            {
                icon_path = "etc/system_face";
            }

            loader.RequestHeroFace(icon_path);

            Texture t = loader.GetFace(icon_path);

            leaderFace.mainTexture = t;
        }
    }

    public void Update()
    {
        if (bExpired)
            return;

        if (mailInfo != null)
        {
            UpdateRemainTime();
            UpdateSenderLeaderFace();
        }
    }
}
