-- Tables of the Business layer (PostgreSQL)
create table if not exists system_param (
    param_key varchar(50) primary key,
    param_value varchar(200)
);

-- Pay-reward campaign: condition_type 1-4, value the JSON list of conditions [{"no":"..."}]
create table if not exists pay_reward (
    id serial primary key,
    condition_type int not null,
    value text,
    begin_time timestamp not null,
    end_time timestamp not null
);

-- Prize tiers: order_amount in cents, git_value the chances given
create table if not exists pay_reward_prize (
    pay_reward_id int not null references pay_reward (id),
    lottery_activity_id bigint not null,
    order_amount int not null,
    git_value int not null
);

-- Chances that could not be sent; upload_flag 1 sent, 2 refused, 3 failed the campaign check
create table if not exists reward_lose (
    flow_no varchar(50) not null,
    card_id varchar(50),
    openid varchar(64),
    branch_no varchar(20),
    upload_flag varchar(1),
    lottery_activity_id bigint not null default 0,
    git_value int not null default 0,
    order_amount numeric(12, 2) not null default 0
);

create table if not exists sale_item (
    flow_no varchar(50) not null,
    item_no varchar(50) not null,
    cls_no varchar(20),
    brand_no varchar(20)
);
