-- Schema of both catalogs (etraxsales and etaltator), for PostgreSQL.
CREATE TABLE dealer (
    dealer_id varchar(20) PRIMARY KEY,
    dealer_name varchar(100) NOT NULL
);

CREATE TABLE security (
    dealer_id varchar(20) NOT NULL REFERENCES dealer,
    user_id varchar(50) NOT NULL,
    password varchar(50) NOT NULL,
    PRIMARY KEY (dealer_id, user_id)
);

CREATE TABLE opportunity (
    dealer_id varchar(20) NOT NULL,
    showroom_id varchar(20),
    emp_id varchar(50),
    opp_start_datetime timestamp NOT NULL,
    opp_end_datetime timestamp NOT NULL,
    sale_amt numeric NOT NULL,
    cust_id integer NOT NULL
);

-- One opportunity a call. The programs send every value as text; dates are month first.
CREATE PROCEDURE Update_Opp_Auto(dealer_id text, showroom_id text, emp_id text, opp_start_datetime text,
                                 opp_end_datetime text, sale_amt text, cust_id text)
LANGUAGE sql
SET datestyle = 'ISO, MDY'
AS $$
    INSERT INTO opportunity
    VALUES (dealer_id, showroom_id, emp_id, opp_start_datetime::timestamp, opp_end_datetime::timestamp,
            sale_amt::numeric, cust_id::integer);
$$;
